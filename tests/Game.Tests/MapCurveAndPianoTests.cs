using System.Collections.Generic;
using Assets.Code;
using Mirelix;
using UnityEngine;
using UnityEngine.UI;
using VirtualPiano;
using Xunit;
using static TestGame;

/// The game's code through the packages and classes it leans on: the map's scroll tween, the tie and slur
/// curves, the on-screen piano.
public class MapCurveAndPianoTests
{
    [Fact]
    public void The_map_scrolls_to_a_far_level_over_frames() => InFreshGame((host, _) =>
    {
        CloseAnnouncement(host);
        host.Command("click Panels/Title/Button_Start");
        host.Command("click Panels/Products/Button_Next");
        host.Command("click Panels/Character_List/m_character_slots_content/#3");
        var scroll = GameObject.Find("LevelMap").GetComponent<ScrollRect>();
        Assert.Equal(0f, scroll.horizontalNormalizedPosition);

        host.Frame();     // the frame after the one that drew the map takes its time, so the tween starts on short frames
        // level 61 sits at 60 button spacings on a map of 5 biomes: 0.5 of the scroll length, less half a biome
        MapController.Instance.scroll_map_to_level_button(60, 0);
        host.Wait(0.05);
        Assert.InRange(scroll.horizontalNormalizedPosition, 0.001f, 0.39f);
        host.Wait(0.3);
        Assert.Equal(0.4f, scroll.horizontalNormalizedPosition, 4);
    });

    static JNoteData Note(float x, float y)
    {
        var n = new JNoteData(0, 1, new MusicXml.Domain.Note { Pitch = new MusicXml.Domain.Pitch { Step = 'E', Octave = 4 } }, 1, 0, null, null);
        n.note_gobj = new GameObject("note");
        n.note_gobj.transform.position = new Vector3(x, y, 0);
        return n;
    }

    [Fact]
    public void A_tie_runs_from_note_to_note_at_one_height_and_a_slur_bends_between_them()
    {
        JNoteData from = Note(100, 40), to = Note(180, 50);
        var tie = JBezierNoteCurve.Slur_draw(true, from, to, 20, Color.black, 40, false, true).GetComponent<LineRenderer>();
        Vector3 first = tie.GetPosition(0), last = tie.GetPosition(tie.positionCount - 1);
        Assert.Equal(100f, first.x, 3);
        Assert.Equal(180f, last.x, 3);
        Assert.Equal(first.y, last.y, 3);

        var slur = JBezierNoteCurve.Slur_draw(true, from, to, 20, Color.black, 40, false, false).GetComponent<LineRenderer>();
        Vector3 mid = slur.GetPosition(slur.positionCount / 2);
        Assert.NotEqual(slur.GetPosition(0).y, slur.GetPosition(slur.positionCount - 1).y, 3);
        Assert.True(mid.y > Mathf.Max(slur.GetPosition(0).y, slur.GetPosition(slur.positionCount - 1).y), "an up slur bends above its notes");
    }

    [Fact]
    public void An_on_screen_piano_key_click_raises_its_midi_number() => InFreshGame((host, _) =>
    {
        LevelManager.Instance.switch_to_MainGame();
        host.Command("click MainGame/Canvas/PianoButtons/Button_Piano");
        var pressed = new List<int>();
        PianoKeyboard.Instance.OnKeyPressed += key => pressed.Add(key.MidiNoteNumber);
        Assert.Equal("", host.Command("click MainGame/Canvas/PianoButtons/VirtualPiano/E4"));
        Assert.Equal("", host.Command("click MainGame/Canvas/PianoButtons/VirtualPiano/C#4"));
        Assert.Equal(new[] { 64, 61 }, pressed);
    });
}
