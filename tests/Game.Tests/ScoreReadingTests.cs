/*
 * Reads one two-staff MusicXML file with repeat endings and checks what the game takes from it.
 * Parse loads the file from the test output's data folder. Data wraps a parsed Note in a
 * JNoteData, which gives the MIDI number, staff, fingering, slurs and ties that are checked here.
 * A second test unfolds the repeats of the parsed score and of a small part built in code.
 */
using System;
using System.IO;
using System.Linq;
using MusicXml;
using MusicXml.Domain;
using Xunit;

public class ScoreReadingTests
{
    static Score Parse() => MusicXmlParser.GetScoreFromString(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "two_hands_repeat.musicxml")), 3, 0, 0);

    /// <summary>
    /// Wraps a note for the given measure number; its words and dynamics are passed on from the
    /// parsed note.
    /// </summary>
    static JNoteData Data(Note n, int measure) => new JNoteData(0, 1, n, measure, 0, n.Words, n.Dynamics);

    [Fact]
    public void Two_staff_piece_gives_the_notes_the_game_plays()
    {
        var score = Parse();
        Assert.Equal(2, score.NumberOfScoreStaves);
        // One list per measure of its non-rest notes, so notes[0] is measure 1, notes[1] measure 2
        // and notes[2] measure 3.
        var notes = score.Parts[0].Measures.Select(m => m.MeasureElements.Where(e => e.Type == MeasureElementType.Note)
            .Select(e => (Note)e.Element).Where(n => !n.IsRest).ToList()).ToList();

        var first = Data(notes[0][0], 1);
        Assert.True(first.isValid);
        Assert.Equal(67, first.midi_number);
        Assert.Equal(1, first.score_staff);
        Assert.Equal(1, first.fingering.FingerNumber);
        Assert.True(first.SlurList.Single().is_start);

        var chord = notes[0].Where(n => n.ScoreStaff == 2).Take(3).ToList();
        Assert.True(chord[1].IsChordTone && chord[2].IsChordTone);
        // Chord tones are sorted before comparing, so the order they are stored in does not
        // matter.
        Assert.Equal(new[] { 43, 47, 50 }, chord.Select(n => Data(n, 1).midi_number).OrderBy(m => m));
        Assert.True(chord.Single(n => Data(n, 1).midi_number == 50).IsHighestInChord);

        var tiedStart = Data(notes[1][0], 2);
        var tiedStop = Data(notes[1][1], 2);
        // Tied is a bit set: bit 1 marks a tie start and bit 2 a tie stop, so each note is checked
        // on its own bit.
        Assert.Equal(1, tiedStart.Tied & 1);
        Assert.Equal(2, tiedStop.Tied & 2);

        var fSharp = Data(notes[2].Single(n => n.Pitch.Step == 'F'), 3);
        Assert.Equal(42, fSharp.midi_number);
        // The altered MIDI number is one above the unaltered one: F is 41 and the sharp raises it
        // to 42.
        Assert.Equal(41, fSharp.midi_number_without_alter);
        Assert.Equal("p", notes[2].Single(n => n.Pitch.Step == 'C' && n.ScoreStaff == 2).Dynamics.Type);
        Assert.False(Data(new Note(), 1).isValid);
    }

    [Fact]
    public void Repeat_with_first_and_second_endings_unfolds_in_played_order()
    {
        var score = Parse();
        UnfoldScore.UnfoldRepeatSign(score);
        // Measures 1 to 3 are played, then 1 and 2 again with the second ending 4 in place of the
        // first ending 3.
        Assert.Equal(new[] { 1, 2, 3, 1, 2, 4 }, score.Parts[0].Measures.Select(m => m.MeasureNumber));
        Assert.True(score.Parts[0].Measures.Last().IsLastRepeatCopy);

        var part = new Part();   // two backward repeats, no forward sign: the second repeats from after the first
        part.Measures.AddRange(Enumerable.Range(1, 4).Select(i => new Measure { MeasureNumber = i, RepeatBackwardTimes = i % 2 == 0 ? 2 : 0 }));
        UnfoldScore.UnfoldRepeatSign(new Score { Parts = { part } });
        // The repeat at 2 goes back to 1, giving 1 2 1 2; the repeat at 4 goes back only to 3,
        // giving 3 4 3 4.
        Assert.Equal(new[] { 1, 2, 1, 2, 3, 4, 3, 4 }, part.Measures.Select(m => m.MeasureNumber));
    }
}
