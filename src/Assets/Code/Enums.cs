using UnityEngine;

/// <summary>
/// Natural note letters with C = 0, so the value is the scale-step index within an octave.
/// </summary>
public enum The7NotesEnum
{
    C = 0,
    D,
    E,
    F,
    G,
    A,
    B
}


/// <summary>
/// Same order and values as The7NotesEnum, so casting between the two maps a letter to its solfège
/// syllable.
/// </summary>
public enum The7NotesEnum_DoReMi
{
    Do = 0,
    Re,
    Mi,
    Fa,
    Sol,
    La,
    Si
}

// https://en.wikipedia.org/wiki/Sol-fa
public enum The12NotesEnum
{
    /// <summary>
    /// Chromatic semitone index from C = 0 to B = 11. The "s" suffix marks a sharp.
    /// </summary>
    C = 0,
    Cs,     // Cs,
    D,
    Ds,     
    E,
    F,
    Fs,
    G,
    Gs,
    A,
    As,     
    B
}


/// <summary>
/// Matches The12NotesEnum value for value, so the two can be cast to each other.
/// </summary>
public enum The12NotesEnum_DoReMi
{
    Do   = 0,
    Do_sharp,  // Do#,
    Re,
    Re_sharp,  // Re#,
    Mi,
    Fa,
    Fa_sharp,  // Fa#,
    Sol,
    Sol_sharp,  // So#,
    La,
    La_sharp,  // La#,
    Si
}



namespace Assets.Code
{
    public enum JMusicKey // major or minor musical key as used for reading music scripts
    {
        Unknown = 0,
        /// <summary>
        /// Enharmonic keys share one value, for example CSharp_Major and DFlat_Major are both 2.
        /// Converting such a value to a name returns only one of the aliases.
        /// </summary>
        C_Major = 1, CSharp_Major = 2, DFlat_Major = 2, D_Major = 3, DSharp_Major = 4, EFlat_Major = 4, E_Major = 5,
        F_Major = 6, FSharp_Major = 7, GFlat_Major = 7, G_Major = 8, GSharp_Major = 9, AFlat_Major = 9,
        A_Major = 10, ASharp_Major = 11, BFlat_Major = 11, B_Major = 12,
        A_Minor = 13, ASharp_Minor = 14, BFlat_Minor = 14, B_Minor = 15,
        C_Minor = 16, CSharp_Minor = 17, DFlat_Minor = 17, D_Minor = 18, DSharp_Minor = 19, EFlat_Minor = 19, E_Minor = 20,
        F_Minor = 21, FSharp_Minor = 22, GFlat_Minor = 22, G_Minor = 23, GSharp_Minor = 24, AFlat_Minor = 24
    }
}


public enum MetronomeMode
{
    Off = 0,
    TillFirstNote,
    EntireSong
};



namespace Assets.Code
{
    public enum GrandStaffMode
    {
        NotSet = 0,
        G_Staff,       // G Clef in Upper staff = Right Hand, Typically C4 (middle C)
        F_Staff,       // F Clef in lower staff = Left Hand, Typically C3
        Both_G_AND_F,  // Grand staff 
    }
}


namespace Assets.Code
{
    public enum GrandStaffMode2
    {
        NotSet = 0,
        Upper_Staff,        // G Clef in Upper staff = Right Hand, Typically C4 (middle C)
        Lower_Staff,       // F Clef in lower staff = Left Hand, Typically C3
        /// <summary>
        /// This value only selects a tab and is not used as a current staff mode.
        /// </summary>
        Both_Staves,   // Grand staff  // used only to select which tab to show!! can't be a current mode!!
    }
}




namespace Assets.Code
{
    public enum GamePlayMode
    {
        NotSet = 0,     // to enable only start with by reaching Game scene
        Normal,         // play notes in time specified in teh music and will act as user pressed and did anything
        AutoPlay,       // play notes in the time specified in the music (sound will come by the normal route automatically)
        WaitMode,       // never advnace further no matter what. will advance once player played correct notes
    }
}




public enum NoteNaming
{
    Unknown = 0,
    /// <summary>
    /// None and Unknown are both 0, so they compare equal.
    /// </summary>
    None = 0,
    CDE,
    DoReMi
}

public enum JAudioSourceType
{
    Unknown = 0,
    Piano1,
    Synth
}




namespace Assets.Code
{
    public enum EnvAvailability
    {
        NotActive = 0,
        StagingOnly,
        AvailableForProduction
    }

    public enum ProductFreeMode
    {
        FreeForEveryone = 0,
        NeedsProductKey
    }

    public enum UpdatePolicyMode
    {
        OnClientRequestButForceUpdateIfBelowMinVersion = 0
    }

    public enum RemoveProductFromPlayers
    {
        Dont = 0
    }
}


public enum JFileDataType        // product has  "Sounds" dir and "Levels" dir. user session data folder has only the FileID name and level number
                                 // also used in versioning !!! DO NOT CHANGE ORDER !!!
{ 
    /// <summary>
    /// Values are used in versioning, so adding or reordering members changes stored meanings.
    /// </summary>
    MasterGameDataSession = 0,   // session data per user, not per product!
    Product,                     // - all game info and user session saved NEXT to game dir
    ProductSession,              // session data per product name
}


public enum StripeMode
{
    Never = 0,
    OnlyWhenWrongNote,
    Always
};

public enum PanelEnum
{
    BuyFullVersionPC,
    PurchaseCompleted,
    Character_Select
}
