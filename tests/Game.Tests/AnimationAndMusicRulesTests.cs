/*
 * Checks the alpha animation job by moving its clock forward by hand, and checks the music helpers
 * on MIDI note numbers and note letters.
 */
using System;
using Assets.Code;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AnimationAndMusicRulesTests
{
    [Fact]
    public void Alpha_blink_advances_and_a_fade_out_ends_hidden()
    {
        var blink = new GameObject("Blink", typeof(RectTransform));
        blink.AddComponent<Image>().color = new Color(1, 1, 1, 0);
        JAnimateAlphaJob.do_job(blink, JAnimateAlpha.JAnimEnum.Blink, is_repeated: true);
        // The clock is passed in, so 1.5 seconds into the blink can be tested without waiting.
        JAnimateAlphaJob.update_objects_alpha_values(DateTime.UtcNow.AddSeconds(1.5));
        Assert.InRange(blink.GetComponent<Image>().color.a, 0.68f, 0.72f);

        var fade = new GameObject("Fade", typeof(RectTransform));
        fade.AddComponent<Image>();
        bool finished = false;
        JAnimateAlphaJob.do_job(fade, 1f, alpha2: 0f, finish_func: _ => finished = true);
        JAnimateAlphaJob.update_objects_alpha_values(DateTime.UtcNow.AddSeconds(2.5));
        Assert.Equal(0f, fade.GetComponent<Image>().color.a);
        // A fade that ends at alpha 0 also deactivates the object and calls its finish function.
        Assert.False(fade.activeSelf);
        Assert.True(finished);
        // The jobs live in static state, so they are cleared here to keep later tests from seeing
        // them.
        JAnimateAlphaJob.stop_all_jobs();
    }

    [Fact]
    public void Note_colours_staff_steps_and_key_colours_follow_the_octave()
    {
        Assert.Equal(new Color(247 / 255f, 45 / 255f, 63 / 255f), JMusic.get_color_for_midi_note(60));
        Assert.Equal(JMusic.get_color_for_midi_note(48), JMusic.get_color_for_midi_note(72));
        // Staff steps count letter names from E4 (64), not semitones: C4 (60) is two steps below,
        // C5 (72) five above and B3 (59) three below.
        Assert.Equal(0, JMusic.midi_number_to_staff_steps(64));
        Assert.Equal(-2, JMusic.midi_number_to_staff_steps(60));
        Assert.Equal(5, JMusic.midi_number_to_staff_steps(72));
        Assert.Equal(-3, JMusic.midi_number_to_staff_steps(59));
        Assert.True(JMusic.is_midi_number_white(60));
        Assert.False(JMusic.is_midi_number_white(61));
        // A letter outside the note names gives -1.
        Assert.Equal(-1, JMusic.convert_note_char_to_0_to_6_number('h'));
    }
}
