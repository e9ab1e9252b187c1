/*
 * Builds the visual annotations and playback volumes for a piano score laid out as one or two
 * building floors. For each hand it compares consecutive fingered notes and places blinking
 * cross-over labels. It also places hand labels, word and dynamic texts, and per-note volumes. The
 * tie pass merges tied notes into one long note, draws the tie curves and removes the absorbed
 * notes from the shared note lists. Its returned map of tie curves, keyed by start time, then goes
 * to the slur pass. That pass draws one slur per matched start/stop pair and marks the notes the
 * slur covers.
 */
using Assets.Code;
using MusicXml.Domain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public partial class create_buildings : MonoBehaviour
{
    /// <summary>
    /// Walks the right-hand (G) and left-hand (F) note lists separately, skipping notes without an
    /// inferred finger. Each fingered note is compared with the previous fingered note of the same
    /// list. When the pair is classified as thumb-under, finger-over or jump, a coloured, blinking
    /// text is created above the later note's x position.
    /// </summary>
    private void add_cross_over_texts(HashSet<MusicXml.Domain.ClefSign> ClefsInUse, List<JNoteData> G_staff_notes_data, List<JNoteData> F_staff_notes_data, float building_box_height, int pillar_height, int number_of_staves_with_notes)
    {
        bool we_have_a_floor_for_the_right_hand, we_have_a_floor_for_the_left_hand;
        create_buildings.what_hands_will_be_used(ClefsInUse, number_of_staves_with_notes, out we_have_a_floor_for_the_right_hand, out we_have_a_floor_for_the_left_hand);
        // Single-staff scores still get one hand, so this return is reached only when
        // what_hands_will_be_used sets neither flag.
        if (!we_have_a_floor_for_the_left_hand && !we_have_a_floor_for_the_right_hand) return;

        // handle RH
        if (we_have_a_floor_for_the_right_hand)
        {
            JNoteData prev_finger_note = null;
            int prev_finger_note_index = -1;
            for (int note_index = 0; note_index < G_staff_notes_data.Count; note_index++)
            {
                JNoteData note = G_staff_notes_data[note_index];
                if (note.inferred_finger_number <= 0) continue;

                // The first fingered note only seeds the comparison; a label can appear only from
                // the second fingered note onward.
                if (prev_finger_note == null)
                {
                    prev_finger_note = note;
                    prev_finger_note_index = note_index;
                    continue;
                }
                
                create_buildings.CrossOverType cross_over_type = get_cross_text_G_staff(prev_finger_note, prev_finger_note_index, note, note_index);
                if (cross_over_type != create_buildings.CrossOverType.Nothing)
                {
                    UnityEngine.Color cross_over_color = get_cross_over_color(cross_over_type);
                    string text_msg = m_cross_over_text[cross_over_type];
                    // The right-hand label sits one floor up (box plus pillar). When a left-hand
                    // floor also exists, it is doubled to reach the upper floor. Example: box 10
                    // and pillar 2 give 12, or 24 with two floors.
                    float y_pos = building_box_height + pillar_height;
                    if (we_have_a_floor_for_the_left_hand) y_pos *= 2f;
                    UnityEngine.GameObject cross_over_gobj = create_text_gobj(text_msg, m_ThumbUnder_tips_parent, new UnityEngine.Vector3(note.note_gobj.transform.position.x, y_pos, -1f), CROSS_OVER_TEXT_FACTOR, m_crossOver_text_prefab);
                    
                    JUtilities.set_GameObject_text_color(cross_over_gobj, cross_over_color);
                    Assets.Code.JAnimateAlphaJob.do_job(cross_over_gobj, m_cross_over_text_blink, 2f, true);
                }
                // Updated only for fingered notes, so an unfingered note in between makes the
                // index gap larger than 1. The classifier then returns Nothing for that pair.
                prev_finger_note = note;
                prev_finger_note_index = note_index;
            }
        }

        // handle LH
        if (we_have_a_floor_for_the_left_hand)
        {
            JNoteData prev_finger_note = null;
            int prev_finger_note_index = -1;
            for (int note_index = 0; note_index < F_staff_notes_data.Count; note_index++)
            {
                JNoteData note = F_staff_notes_data[note_index];
                if (note.inferred_finger_number <= 0) continue;

                if (prev_finger_note == null)
                {
                    prev_finger_note = note;
                    prev_finger_note_index = note_index;
                    continue;
                }

                create_buildings.CrossOverType cross_over_type = get_cross_text_F_staff(prev_finger_note, prev_finger_note_index, note, note_index);
                if (cross_over_type != create_buildings.CrossOverType.Nothing)
                {
                    UnityEngine.Color cross_over_color = get_cross_over_color(cross_over_type);
                    string text_msg = m_cross_over_text[cross_over_type];
                    // The left hand always uses the first-floor height with no doubling, unlike
                    // the right-hand branch above.
                    float y_pos = building_box_height + pillar_height;
                    UnityEngine.GameObject cross_over_gobj = create_text_gobj(text_msg, m_ThumbUnder_tips_parent, new UnityEngine.Vector3(note.note_gobj.transform.position.x, y_pos, -1f), CROSS_OVER_TEXT_FACTOR, m_crossOver_text_prefab);
                    
                    JUtilities.set_GameObject_text_color(cross_over_gobj, cross_over_color);
                    Assets.Code.JAnimateAlphaJob.do_job(cross_over_gobj, m_cross_over_text_blink, 2f, true);

                }
                prev_finger_note = note;
                prev_finger_note_index = note_index;
            }
        }
    }

    /// <summary>
    /// With two or more staves holding notes, both hands get a floor. With one staff the right hand
    /// is assumed, unless the clef set lacks G, in which case only the left hand is used.
    /// </summary>
    private static void what_hands_will_be_used(HashSet<MusicXml.Domain.ClefSign> ClefsInUse, int number_of_staves_with_notes, out bool we_have_a_floor_for_the_right_hand, out bool we_have_a_floor_for_the_left_hand)
    {
        if (number_of_staves_with_notes >= 2)
        {
            we_have_a_floor_for_the_right_hand = true;
            we_have_a_floor_for_the_left_hand = true;
        }
        else
        {
            we_have_a_floor_for_the_right_hand = true;
            we_have_a_floor_for_the_left_hand = false;
            if (!ClefsInUse.Contains(MusicXml.Domain.ClefSign.G))
            {
                we_have_a_floor_for_the_right_hand = false;
                we_have_a_floor_for_the_left_hand = true;
            }
        }
    }

    /// <summary>
    /// Maps each cross-over kind to its label colour; any other value, including Nothing, falls
    /// back to black.
    /// </summary>
    private UnityEngine.Color get_cross_over_color(create_buildings.CrossOverType cross_over_type)
    {
        if (cross_over_type == create_buildings.CrossOverType.ThumbUnder)
        {
            return UnityEngine.Color.green;
        }
        if (cross_over_type == create_buildings.CrossOverType.FingerOver)
        {
            return UnityEngine.Color.cyan;
        }
        if (cross_over_type == create_buildings.CrossOverType.Jump)
        {
            return UnityEngine.Color.red;
        }
        return UnityEngine.Color.black;
    }

    /// <summary>
    /// Classifies a right-hand finger change between two notes that must be adjacent in the list
    /// (index gap exactly 1). Rising or repeated pitch (difference &gt;= 0) is checked first. A
    /// later finger 1 after a higher finger is a thumb-under within 4 semitones and a jump beyond
    /// it. Example: finger 3 on MIDI 64 then finger 1 on 65 gives difference 1, so ThumbUnder; the
    /// same fingers on 64 then 70 give a Jump. Falling pitch mirrors this, with finger 1 to a
    /// higher finger as finger-over.
    /// </summary>
    private create_buildings.CrossOverType get_cross_text_G_staff(JNoteData prev_finger_note, int prev_finger_note_index, JNoteData note, int note_index)
    {
        int dif_is_for_succession = note_index - prev_finger_note_index;
        if (dif_is_for_succession != 1) return create_buildings.CrossOverType.Nothing;

        int finger_number_A = prev_finger_note.inferred_finger_number;
        int finger_number_B = note.inferred_finger_number;
        int midi_number_A = prev_finger_note.midi_number;
        int dif_is_symetric = note.midi_number - midi_number_A;

        // A difference of 0 satisfies both branches, but this rising branch runs first, so
        // repeated pitches are judged by the ascending rules.
        if (dif_is_symetric >= 0 && dif_is_for_succession == 1)
        {
            if (finger_number_A > 1 && finger_number_B == 1)
                // Cross_Type_Is = Thumb_Under or Jump
            {
                if (dif_is_symetric <= 4)
                    return create_buildings.CrossOverType.ThumbUnder;
                else return create_buildings.CrossOverType.Jump;
            }
            if (finger_number_B < finger_number_A) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_B == finger_number_A && dif_is_symetric > 4) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;

            // Span limits for otherwise normal fingering: from thumb to finger 2 more than 16
            // semitones, from thumb to any finger more than 20, and from any other finger more
            // than 10 all count as jumps.
            if (finger_number_A == 1 && finger_number_B == 2 && dif_is_symetric > 16)
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_A == 1 && dif_is_symetric > 20) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_A > 1 && dif_is_symetric > 10) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
        }

        if (dif_is_symetric <= 0 && dif_is_for_succession == 1)
        {
            if (finger_number_A == 1 && finger_number_B > 1)
                // Cross_Type_Is = Finger_Over or Jump
            {
                if (dif_is_symetric >= -4)
                    return create_buildings.CrossOverType.FingerOver;
                else return create_buildings.CrossOverType.Jump;
            }
            if (finger_number_B > finger_number_A) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_B == finger_number_A && dif_is_symetric < -4) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;

            if (finger_number_A == 2 && finger_number_B == 1 && dif_is_symetric < -16)
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_B == 1 && dif_is_symetric < -20) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_B > 1 && dif_is_symetric < -10) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
        }
        return create_buildings.CrossOverType.Nothing;

    }

    /// <summary>
    /// Mirror of the right-hand classifier for the left hand. On rising pitch, thumb followed by a
    /// higher finger is finger-over (up to 4 semitones). On falling pitch, a higher finger followed
    /// by the thumb is thumb-under (down to -4). The jump thresholds of 16, 20 and 10 semitones are
    /// kept with signs and finger roles swapped.
    /// </summary>
    private create_buildings.CrossOverType get_cross_text_F_staff(JNoteData prev_finger_note, int prev_finger_note_index, JNoteData note, int note_index)
    {
        int dif_is_for_succession = note_index - prev_finger_note_index;
        if (dif_is_for_succession != 1) return create_buildings.CrossOverType.Nothing;

        int finger_number_A = prev_finger_note.inferred_finger_number;
        int finger_number_B = note.inferred_finger_number;
        int midi_number_A = prev_finger_note.midi_number;
        int dif_is_symetric = note.midi_number - midi_number_A;

        // Repeated pitch (difference 0) is decided here by the rising rules before the falling
        // branch is reached.
        if (dif_is_symetric >= 0 && dif_is_for_succession == 1)
        {
            if (finger_number_A == 1 && finger_number_B > 1)
                // Cross_Type_Is = Finger_Over or Jump
            {
                if (dif_is_symetric <= 4)
                    return create_buildings.CrossOverType.FingerOver;
                else return create_buildings.CrossOverType.Jump;
            }
            if (finger_number_B > finger_number_A) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_B == finger_number_A && dif_is_symetric > 4) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;

            if (finger_number_A == 2 && finger_number_B == 1 && dif_is_symetric > 16)
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_B == 1 && dif_is_symetric > 20) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_B > 1 && dif_is_symetric > 10) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
        }

        if (dif_is_symetric <= 0 && dif_is_for_succession == 1)
        {
            if (finger_number_A > 1 && finger_number_B == 1)
                // Cross_Type_Is = Thumb_Under or Jump
            {
                if (dif_is_symetric >= -4)
                    return create_buildings.CrossOverType.ThumbUnder;
                else return create_buildings.CrossOverType.Jump;
            }
            if (finger_number_B < finger_number_A) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_B == finger_number_A && dif_is_symetric < -4) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;

            if (finger_number_A == 1 && finger_number_B == 2 && dif_is_symetric < -16)
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_A == 1 && dif_is_symetric < -20) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
            else if (finger_number_A > 1 && dif_is_symetric < -10) // CROSS_TYPE = Jump
                return create_buildings.CrossOverType.Jump;
        }
        return create_buildings.CrossOverType.Nothing;

    }

    /// <summary>
    /// Places "L.H."/"R.H." labels at x_pos. With two or more staves both labels hang under the G
    /// staff object. L.H. sits at half a box plus the lower pillar, and R.H. one floor higher.
    /// Example: box 10, between-floor pillar 2, lower pillar 3 puts L.H. at 8 and R.H. at 20.
    /// </summary>
    private void add_RH_LH_words(UnityEngine.GameObject G_staff_gobj, UnityEngine.GameObject F_staff_gobj, float x_pos, UnityEngine.Color color, int num_of_staff_used, HashSet<MusicXml.Domain.ClefSign> clefs_used, float building_box_height, int pillar_height_between_floors, int lower_staff_pillar_height)
    {
        if (clefs_used == null || clefs_used.Count == 0)
        {
            JLogger.Instance.JDebug_Error("add_RH_LH_words: we dont have any stuff !! (we_have_F_staff==false) AND (we_have_G_staff==false)");
            return;
        }

        if (num_of_staff_used >= 2)
        {
            UnityEngine.GameObject L_H_gobj = create_text_gobj("L.H.", G_staff_gobj, new UnityEngine.Vector3(x_pos, building_box_height / 2 + lower_staff_pillar_height, -1f), 2f, m_tmp_text_prefab);
            JUtilities.set_GameObject_text_color(L_H_gobj, color);

            UnityEngine.GameObject R_H_gobj = create_text_gobj("R.H.", G_staff_gobj, new UnityEngine.Vector3(x_pos, building_box_height * 1.5f + pillar_height_between_floors + lower_staff_pillar_height, -1f), 2f, m_tmp_text_prefab);
            JUtilities.set_GameObject_text_color(R_H_gobj, color);

            return;
        }
        else
        {
            bool clefs_used__F_sign = clefs_used.Contains(MusicXml.Domain.ClefSign.F);
            bool clefs_used__G_sign = clefs_used.Contains(MusicXml.Domain.ClefSign.G);
            // A single staff that lists both F and G clefs gets no hand label at all.
            if (clefs_used__F_sign && clefs_used__G_sign) return;
            string gobj_text = "R.H.";
            UnityEngine.GameObject staff_gobj = G_staff_gobj;
            // Only an F clef without G switches to the left-hand label on the F staff. Any other
            // single-staff clef set keeps "R.H." on the G staff.
            if (clefs_used__F_sign && !clefs_used__G_sign)
            {
                staff_gobj = F_staff_gobj;
                gobj_text = "L.H.";
            }
            UnityEngine.GameObject hand_gobj = create_text_gobj(gobj_text, staff_gobj, new UnityEngine.Vector3(x_pos, building_box_height / 2 + lower_staff_pillar_height, -1f), 2f, m_tmp_text_prefab);
            JUtilities.set_GameObject_text_color(hand_gobj, color);

            return;
        }
    }

    /// <summary>
    /// Volumes are carried forward in list order. Each staff starts at 100, and a dynamic on a note
    /// changes the running volume for that note and all later notes of the affected staff or
    /// staves. The 0..127 value is derived by scaling against the "ff" entry.
    /// </summary>
    private void set_notes_volume(List<JNoteData> m_grand_staff_notes_data, Dictionary<string, int> m_dynamicsVolume)
    {
        int staff1_volume = 100;
        int staff2_volume = 100;

        // Reads the static dictionary rather than the parameter; if it has no "ff" key, maxVolume
        // stays 0 and that 0 is passed as the scale maximum.
        create_buildings.m_dynamicsVolume.TryGetValue("ff", out int maxVolume);

        foreach (JNoteData note in m_grand_staff_notes_data)
        {
            create_buildings.set_staves_volume_according_to_dynamics(m_dynamicsVolume, ref staff1_volume, ref staff2_volume, note);
            // Staff 2 takes the second running volume; every other staff number, including 0 or 3,
            // uses the first.
            if (note.part_staff == 2)
            {
                note.note_volume = staff2_volume;
                int scaled_volume = car.scale_note_volume(staff2_volume,127, maxVolume);
                note.note_volume127 = scaled_volume;
            }
            else
            {
                note.note_volume = staff1_volume;
                int scaled_volume = car.scale_note_volume(staff1_volume, 127, maxVolume);
                note.note_volume127 = scaled_volume;
            }
        }
    }

    /// <summary>
    /// Updates the running staff volumes from a note's dynamic mark. A note without dynamics, or
    /// with a type missing from the dictionary (logged), changes nothing. The both-staves flag is
    /// filled in by add_dynamics, so that method has to run before this one for the flag to take
    /// effect.
    /// </summary>
    private static void set_staves_volume_according_to_dynamics(Dictionary<string, int> m_dynamicsVolume, ref int staff1_volume, ref int staff2_volume, JNoteData note)
    {
        if (note.dynamics == null) return;

        if (!m_dynamicsVolume.TryGetValue(note.dynamics.Type, out int volume))
        {
            JLogger.Instance.JDebug_Error("dynamics " + note.dynamics.Type + " not found in dynamics volume dictionary");
            return;
        }

        if (note.dynamics_affect_both_staffs == true)
        {
            staff1_volume = volume;
            staff2_volume = volume;
            return;
        }

        if (note.part_staff == 2)
        {
            staff2_volume = volume;
            return;
        }

        staff1_volume = volume;
    }

    /// <summary>
    /// Comparator that orders notes by start time. At equal times a note carrying a dynamic sorts
    /// before one without, so its volume change is already in place when the other notes at that
    /// moment are processed in list order.
    /// </summary>
    int sort_two_notes_func(JNoteData a, JNoteData b)
    {
        int compare_position = a.quarters_from_beginning.CompareTo(b.quarters_from_beginning);
        if (compare_position != 0)
        {
            return compare_position;
        }

        // a and be are in the same quarters_from_beginning time
        if (a.dynamics != null && b.dynamics != null)
        {
            return 0;
        }
        if (a.dynamics != null)
        {
            return -1;
        }
        if (b.dynamics != null)
        {
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Adds every text word attached to a note. Each word is parented to the building that holds
    /// the note object and placed at the note's x position in a fixed orange colour.
    /// </summary>
    private void add_note_associated_words(List<JNoteData> m_grand_staff_notes_data, bool we_have_two_floors)
    {
        foreach (JNoteData note in m_grand_staff_notes_data)
        {
            if (note.words != null)
            {
                foreach (MusicXml.Domain.MeasureWord word in note.words)
                {
                    UnityEngine.Vector3 note_pos = note.note_gobj.transform.position;
                    UnityEngine.GameObject building_gobj = note.note_gobj.transform.parent.gameObject;
                    add_word_to_building(note.score_staff, note.measure_number, building_gobj, word, note, true, note_pos.x, create_buildings.m_pillar_height_between_floors, create_buildings.m_building_box_height, new UnityEngine.Color32(255, 178, 102, 255), we_have_two_floors);
                }
            }
        }
    }

    /// <summary>
    /// Creates a dynamic text for each note that has one, then records whether that text lies
    /// between the two floors. That record later decides if the volume change hits both staves.
    /// </summary>
    private void add_dynamics(List<JNoteData> m_grand_staff_notes_data, bool we_have_two_floors)
    {
        foreach (JNoteData note in m_grand_staff_notes_data)
        {
            if (note.dynamics != null)
            {
                MusicXml.Domain.MeasureWord dyn_txt = create_MeasureWord_from_dynamics(note.dynamics);
                UnityEngine.Vector3 note_pos = note.note_gobj.transform.position;
                // the dynamics are always in the bottom staff so they use the bottom staff number as building number
                UnityEngine.GameObject dyn_text_gobj = add_word_to_building(note.score_staff - 1, note.measure_number, note.note_gobj, dyn_txt, note, true, note_pos.x, create_buildings.m_pillar_height_between_floors, create_buildings.m_building_box_height, m_dynamics_color, we_have_two_floors, m_tmp_text_dynamics_prefab);
                note.dynamics_affect_both_staffs = does_dynamic_affect_both_staffs(dyn_text_gobj, note, we_have_two_floors);
            }
        }
    }

    /// <summary>
    /// Explicit placement decides first. "above" written on staff 2, or "below" on another staff,
    /// puts the mark between the floors, so it applies to both. Without a matching placement, the
    /// text's height decides. Example: pillar 2, box 10 gives a band from 9 to 19, so a text at y
    /// 12 affects both staves.
    /// </summary>
    bool does_dynamic_affect_both_staffs(UnityEngine.GameObject dyn_text_gobj, JNoteData note, bool we_have_two_floors)
    {
        if (dyn_text_gobj == null) return false;

        if (note.dynamics == null) return false;
        if (we_have_two_floors == false) return false;
        if (note.dynamics.placement != null)
        {
            string placement = note.dynamics.placement.ToLower();
            if ((placement == "above") && (note.part_staff == 2))
            {
                return true;
            }
            if ((placement == "below") && (note.part_staff != 2))
            {
                return true;
            }
        }

        // no placment tag so test from its height
        float y_pos = dyn_text_gobj.transform.position.y;
        float upper_floor_up = create_buildings.m_pillar_height_between_floors + create_buildings.m_building_box_height + create_buildings.m_pillar_height_between_floors + create_buildings.m_building_box_height / 2;
        float lower_floor_up = create_buildings.m_pillar_height_between_floors + create_buildings.m_pillar_height_between_floors + create_buildings.m_building_box_height / 2;
        if ((y_pos < upper_floor_up) && (y_pos > lower_floor_up))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Wraps a dynamic mark as a word so add_word_to_building can place it. The dynamic type is the
    /// displayed text, and only its relative offsets, staff and placement are carried over.
    /// </summary>
    public MusicXml.Domain.MeasureWord create_MeasureWord_from_dynamics(MusicXml.Domain.MeasureDynamic dynamics)
    {
        return new MusicXml.Domain.MeasureWord()
        {
            Word = dynamics.Type, defaultX = 0, defaultY = 0,
            relativeX = dynamics.RelativeX,
            relativeY = dynamics.RelativeY,
            fontSize = 12,
            halign = null,
            valign = null,
            staff = dynamics.Staff,
            placement = dynamics.placement
        };
    }

    /// <summary>
    /// Handles slur numbers 0 through the largest used number in separate passes over the whole
    /// note list. In each pass a start opens a slur and the next stop of the same number closes it
    /// and draws a magenta curve. A stop with nothing open is logged and ignored. A second start
    /// while one is open is logged and replaces the earlier start. A start left open at the end of
    /// the list draws nothing.
    /// </summary>
    private void add_slur_curves(List<JNoteData> all_notes_data, SortedDictionary<double, List<CurveInfo>> tied_curves)
    {
        int max_slur_number = get_max_slur_number(all_notes_data);

        // -1 means no note carries any slur.
        if (max_slur_number < 0)
        {
            return;
        }

        for (int slur_number = 0; slur_number <= max_slur_number; slur_number++)
        {
            bool wait_for_end_slur = false;
            JNoteData start_slur_note = null;
            JNoteData end_slur_note = null;
            int start_slur_index = -1;
            MusicXml.Domain.Slur slur = null;
            for (int note_index = 0; note_index < all_notes_data.Count; note_index++)
            {
                JNoteData note = all_notes_data[note_index];
                if (note.SlurList == null) continue;
                foreach (MusicXml.Domain.Slur note_slur in note.SlurList)
                {
                    if (note_slur.slur_number != slur_number) continue;

                    if (wait_for_end_slur == false)
                    {
                        if (note_slur.is_start == true)
                        {
                            wait_for_end_slur = true;
                            start_slur_note = note;
                            start_slur_index = note_index;
                            slur = note_slur;
                            end_slur_note = null;
                        }
                        else
                        {
                            string err_msg = string.Format("Slur number {0} - found an end before a start. end note info: measure={1} key_num={2} pos={3} voice={4} staff={5}",
                                    slur_number, note.measure_number, note.piano_key_number_normalized, note.quarters_from_beginning, note.voice, note.part_staff);
                            JLogger.Instance.JDebug_Error(err_msg);
                            m_building_order_error_message += "\r\n\r\n" + err_msg;
                        }
                    }
                    else
                    {
                        if (note_slur.is_start == true)
                        {
                            string err_msg = string.Format("Slur number {0} - found a start before an end. start note info: measure={1} key_num={2} pos={3} voice={4} staff={5}",
                                    slur_number, note.measure_number, note.piano_key_number_normalized, note.quarters_from_beginning, note.voice, note.part_staff);
                            JLogger.Instance.JDebug_Error(err_msg);
                            m_building_order_error_message += "\r\n\r\n" + err_msg;

                            wait_for_end_slur = true;
                            start_slur_note = note;
                            start_slur_index = note_index;
                            slur = note_slur;
                            end_slur_note = null;
                        }
                        else
                        {
                            // we have a 'start slur' and a 'stop slur' - draw slur curve
                            wait_for_end_slur = false;
                            end_slur_note = note;
                            // The stop note's index is the exclusive end, so the marked range
                            // covers the start note up to, but not including, the stop note.
                            mark_notes_as_part_of_slur(start_slur_index, note_index, all_notes_data);

                            bool is_up_slur = is_up_slur_curve(slur.placement, m_softwareIdentification, m_softwareNames);
                            // Asks whether a tie curve in the same direction starts at the slur's
                            // start time, so the drawer can shape the slur to match it.
                            bool mimic_tied_notes = is_tied_curve_on_the_same_pos(is_up_slur, start_slur_note.quarters_from_beginning, tied_curves);
                            GameObject slur_curve_gobj = JBezierNoteCurve.Slur_draw(is_up_slur, start_slur_note, end_slur_note, m_building_box_height, UnityEngine.Color.magenta, m_musicXML_tenths, mimic_tied_notes, false);
                            slur_curve_gobj.transform.SetParent(m_Slur_curves_parent.transform);

                            // advance to the next slur
                            start_slur_note = null;
                            end_slur_note = null;
                            start_slur_index = -1;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks up tie curves by the exact start time in quarters and reports whether any of them has
    /// the same up/down direction. A null map or a time with no entry gives false.
    /// </summary>
    bool is_tied_curve_on_the_same_pos(bool is_up_slur, double quarters_from_beginning, SortedDictionary<double, List<CurveInfo>> tied_curves)
    {
        if (tied_curves == null)
        {
            return false;
        }

        if (tied_curves.ContainsKey(quarters_from_beginning) == false)
        {
            return false;
        }

        foreach (CurveInfo curve_info in tied_curves[quarters_from_beginning])
        {
            if (curve_info.is_up_curve == is_up_slur)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// When bit 0x2 of the identification value is set, every slur is drawn up. Otherwise any
    /// placement other than exactly "below", including null or "above", is also drawn up.
    /// </summary>
    static bool is_up_slur_curve(string above_or_below_slur_str, ulong m_softwareIdentification = 0, List<string> m_softwareName = null)
    {
        if ((m_softwareIdentification & (ulong)0x00000002) > 0)
        {
            // ThinkTime does not write <placement tags for slurs. all the slurs
            // in Beethoven's 5th piano concerto 1st cycle are down.
            return true;
        }
        return above_or_below_slur_str != "below";
    }

    /// <summary>
    /// True when any listed exporter name contains the given text as a substring; a null list gives
    /// false.
    /// </summary>
    private static bool IsMusixXMLSoftwareExporterName(List<string> m_softwareName, string software_name)
    {
         
        if (m_softwareName != null)
        {
            foreach (string name in m_softwareName)
            {
                if (name.Contains(software_name))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Rejects a reversed or empty range, an end past the list, or a negative start; each case is
    /// logged and appended to the order error message. For a slur whose start and end notes lie on
    /// different staves, every note in the range is marked. Otherwise only notes on the start
    /// note's staff are marked. Example: start 3, end 6 marks indices 3, 4 and 5.
    /// </summary>
    private void mark_notes_as_part_of_slur(int start_slur_index, int end_slur_index, List<JNoteData> all_notes_data)
    {
        if (start_slur_index >= end_slur_index)
        {
            JLogger.Instance.JDebug_Error(string.Format("mark_notes_as_part_of_slur: start_slur_index >= end_slur_index   start_slur_index={0}  end_slur_index={1}", start_slur_index, end_slur_index), null, JLogger.WarningLevel.L3_Important);
            m_building_order_error_message = (m_building_order_error_message + "\r\n\r\n" + string.Format("mark_notes_as_part_of_slur: start_slur_index >= end_slur_index   start_slur_index={0}  end_slur_index={1}", start_slur_index, end_slur_index));
            return;
        }

        if (end_slur_index >= all_notes_data.Count)
        {
            JLogger.Instance.JDebug_Error(string.Format("mark_notes_as_part_of_slur: end_slur_index>=all_notes_data.Count   end_slur_index={0}  all_notes_data.Count={1}", end_slur_index, all_notes_data.Count), null, JLogger.WarningLevel.L3_Important);
                        m_building_order_error_message = (m_building_order_error_message + "\r\n\r\n" + string.Format("mark_notes_as_part_of_slur: end_slur_index>=all_notes_data.Count   end_slur_index={0}  all_notes_data.Count={1}", end_slur_index, all_notes_data.Count));
            return;
       }

        if (start_slur_index < 0)
        {
            JLogger.Instance.JDebug_Error(string.Format("mark_notes_as_part_of_slur: start_slur_index<0   start_slur_index={0}", start_slur_index), null, JLogger.WarningLevel.L3_Important);
                        m_building_order_error_message = (m_building_order_error_message + "\r\n\r\n" + string.Format("mark_notes_as_part_of_slur: start_slur_index<0   start_slur_index={0}", start_slur_index));
            return;
        }
        
        int slur_staff_num;
        if (all_notes_data[start_slur_index].part_staff != all_notes_data[end_slur_index].part_staff)
        {
            // the slur is between two staves
            for (int note_index = start_slur_index; note_index < end_slur_index; note_index++)
            { // mark all notes between start and end as part of slur
                all_notes_data[note_index].is_part_of_slur = true;
            }
            return;
        }

        slur_staff_num = all_notes_data[start_slur_index].part_staff;
        for (int note_index = start_slur_index; note_index < end_slur_index; note_index++)
        {
            JNoteData note = all_notes_data[note_index];
            if (note.part_staff == slur_staff_num)
            {
                note.is_part_of_slur = true;
            }
        }
    }

    // find all tied notes
    //    for each tied beginning note
    //      if the end part of the tied note is a 'draw', create a long note and mark store the links in quartesPos_tiedCurves
    //      otherwise create a curve and mark store the links in quartesPos_tiedCurves
    // if the nuber of CurveInfo in quartesPos_tiedCurves == 1
    //      call api JBezierNoteCurve.Tied_draw with is_up_curve set the value of note.stem_direction != MusicXml.Domain.StemDirection.Down
    // if the nuber of CurveInfo in quartesPos_tiedCurves > 1
    //      sort the notes by its note_index (jnote.note_number) in used in building_holders_helper.cs:add_gobj
    //      if the nuber of CurveInfo in quartesPos_tiedCurves == 2
    //          on the lowest note draw a down curve
    //          on the highest note draw a up curve
    //      else by order
    //          on the lowest note draw a down curve
    //          on the highest note draw a up curve
    //          alternate the curve direction for all the middle CurveInfo from lower to highest
    private SortedDictionary<double, List<CurveInfo>> add_tied_notes_curves(List<JNoteData> all_notes_data)
    {
        // Keyed by the start time of each curve's first note. A SortedDictionary keeps the later
        // drawing in time order and lets the slur pass look up ties by start time.
        SortedDictionary<double, List<CurveInfo>> quartesPos_tiedCurves = new();
        try
        {
            for (int note_index = 0; note_index < all_notes_data.Count; note_index++)
            {
                JNoteData jnote = all_notes_data[note_index];
                if (jnote.Tied == 0) continue;

                // Bit 8 marks a let-ring note. It gets its own curve and a length limit, and is
                // then still checked below for an ordinary tie start.
                if ((jnote.Tied & 8) > 0)
                {
                    jnote.letRing = true;
                    JBezierNoteCurve.Tied_letRing_draw(m_Tied_curves_parent, jnote, m_building_box_height, m_musicXML_tenths, m_quarter_note_x_space);
                    jnote.letRing_max_length = get_letRing_max_length(all_notes_data, note_index);
                }
                if ((jnote.Tied & 1) == 0) continue; // not a tied note
                
                int note_piano_key_number = jnote.midi_number;
                JNoteData tieEndNote = null;
                int tieEnd_index = -1;
                double total_tieDuration = jnote.duration_in_quarters;
                JNoteData lastConnectedTiedNote = jnote; 

                float deltaX;
                // Scans forward only through notes of the same MIDI pitch, and each one found adds
                // its duration to the total. A note with bit 4 links the chain and becomes the
                // start of the next segment. The first note with bit 2 ends the search.
                for (int next_note_index = note_index + 1; next_note_index < all_notes_data.Count; next_note_index++)
                {
                    JNoteData next_jnote = all_notes_data[next_note_index];
                    // Notes of other pitches in between, such as other chord members or voices,
                    // are skipped.
                    if (next_jnote.midi_number != note_piano_key_number) continue;
                    total_tieDuration += next_jnote.duration_in_quarters;
                    if ((next_jnote.Tied & 4) > 0)
                    {
                        add_curve_to_dictionary(quartesPos_tiedCurves, lastConnectedTiedNote, next_jnote,true);
                        lastConnectedTiedNote = next_jnote;
                    }
                    else if ((next_jnote.Tied & 2) > 0)
                    {
                        tieEndNote = next_jnote;
                        tieEnd_index = next_note_index;
                        break;
                    }
                }
                // An unterminated tie is logged and left as it is. Any segment curves already
                // added for its bit-4 links stay in the map.
                if (tieEndNote == null)
                {
                    string err_msg = string.Format("add_tied_notes_curves: Could not find the end of the tied note. note info: measure={0} key_num={1} pos={2} voice={3} staff={4}",
                                jnote.measure_number, jnote.piano_key_number_normalized, jnote.quarters_from_beginning, jnote.voice, jnote.part_staff);
                    JLogger.Instance.JDebug_Error(err_msg);
                    m_building_error_message = (m_building_error_message + "\r\n\r\n" + err_msg);
                    continue;
                }
                else
                {
                    // The first note absorbs the whole tied duration and is stretched on x.
                    // Example: durations 1, 1 and 2 give 4 quarters, so the note spans 4 *
                    // m_quarter_note_x_space.
                    jnote.duration_in_quarters = total_tieDuration;
                    deltaX = (float)jnote.duration_in_quarters * m_quarter_note_x_space;
                    jnote.locationEnd.x = jnote.locationStart.x + deltaX;

                    // The end index is inclusive, so the closing note is flagged along with every
                    // same-pitch note in the chain and is removed later.
                    for (int next_note_index = note_index + 1; next_note_index <= tieEnd_index; next_note_index++)
                    {
                        JNoteData next_jnote = all_notes_data[next_note_index];
                        if (next_jnote.midi_number == jnote.midi_number)
                        {
                            next_jnote.SkipBecauseOfTie = true;
                        }
                    }

                    add_curve_to_dictionary(quartesPos_tiedCurves, lastConnectedTiedNote, tieEndNote, true);
                }
            }
            // Curves are drawn before the flagged notes are removed, since the CurveInfo entries
            // still point at those end notes.
            draw_all_tied_curves(quartesPos_tiedCurves);
            remove_all_notes_toSkipBecauseOfTie();
        }
        catch (Exception ex)
        {
            JLogger.Instance.JDebug_Error("add_tied_notes_curves: catch=" + ex, null, JLogger.WarningLevel.L3_Important);
        }
        return quartesPos_tiedCurves;
    }
    /// <summary>
    /// Splits the collected curves into staff 1 and all other staves before drawing. This keeps the
    /// up/down stacking of simultaneous ties from mixing the two hands.
    /// </summary>
    private void draw_all_tied_curves(SortedDictionary<double, List<CurveInfo>> quartesPos_tiedCurves)
    {
        if (quartesPos_tiedCurves.Count == 0) return;

        SortedDictionary<double, List<CurveInfo>> G_staff_quartesPos_tiedCurves = new();
        SortedDictionary<double, List<CurveInfo>> F_staff_quartesPos_tiedCurves = new();


        foreach (KeyValuePair<double, List<CurveInfo>> quartesPos in quartesPos_tiedCurves)
        {
            foreach (CurveInfo curveInfo in quartesPos.Value)
            {
                if (curveInfo.start_note.part_staff == 1)
                {
                    if (!G_staff_quartesPos_tiedCurves.ContainsKey(quartesPos.Key))
                    {
                        List<CurveInfo> curveInfo_list = new();
                        curveInfo_list.Add(curveInfo);
                        G_staff_quartesPos_tiedCurves.Add(quartesPos.Key, curveInfo_list);
                    }
                    else
                    {
                        G_staff_quartesPos_tiedCurves[quartesPos.Key].Add(curveInfo);
                    }
                }
                else
                {
                    if (!F_staff_quartesPos_tiedCurves.ContainsKey(quartesPos.Key))
                    {
                        List<CurveInfo> curveInfo_list = new();
                        curveInfo_list.Add(curveInfo);
                        F_staff_quartesPos_tiedCurves.Add(quartesPos.Key, curveInfo_list);
                    }
                    else
                    {
                        F_staff_quartesPos_tiedCurves[quartesPos.Key].Add(curveInfo);
                    }
                }
            }
        }

        draw_all_tied_curves_staff(G_staff_quartesPos_tiedCurves);
        draw_all_tied_curves_staff(F_staff_quartesPos_tiedCurves);
    }

    /// <summary>
    /// At each start time a lone tie takes its direction from is_stem_down for its start note. With
    /// several ties, they are ordered by note number. The lowest curves down and the highest up,
    /// and any in between alternate, starting with up from the second lowest.
    /// </summary>
    private void draw_all_tied_curves_staff(SortedDictionary<double, List<CurveInfo>> quartesPos_tiedCurves)
    {
        if (quartesPos_tiedCurves.Count == 0) return;
        foreach (KeyValuePair<double, List<CurveInfo>> quartesPos in quartesPos_tiedCurves)
        {
            List<CurveInfo> curveInfoList = quartesPos.Value;
            if (curveInfoList.Count == 0) continue;

            if (curveInfoList.Count == 1)
            {
                CurveInfo curveInfo = curveInfoList[0];
                bool is_single_up_curve = is_stem_down(curveInfo.start_note.stem_direction, curveInfo.start_note.note_number);
                curveInfo.is_up_curve = is_single_up_curve;
                JBezierNoteCurve.Tied_draw(m_Tied_curves_parent, is_single_up_curve, curveInfo.start_note, curveInfo.end_note, m_building_box_height, m_musicXML_tenths);
                continue;
            }

            // Sorting by note_number gives the bottom-to-top order that the direction rule relies
            // on.
            curveInfoList.Sort((CurveInfo a, CurveInfo b) => a.start_note.note_number.CompareTo(b.start_note.note_number));

            CurveInfo bottomNote = curveInfoList[0];
            bool is_down_curve = false;
            bottomNote.is_up_curve = is_down_curve;
            JBezierNoteCurve.Tied_draw(m_Tied_curves_parent, is_down_curve, bottomNote.start_note, bottomNote.end_note, m_building_box_height, m_musicXML_tenths);

            CurveInfo topNote = curveInfoList[curveInfoList.Count - 1];
            bool is_up_curve = true;
            topNote.is_up_curve = is_up_curve;
            JBezierNoteCurve.Tied_draw(m_Tied_curves_parent, is_up_curve, topNote.start_note, topNote.end_note, m_building_box_height, m_musicXML_tenths);

            if (curveInfoList.Count == 2) continue;

            // more than two in quartesPos_tiedCurves
            is_up_curve = true;
            for (int i = 1; i < curveInfoList.Count - 1; i++)
            {
                CurveInfo tiedCurveInfo = curveInfoList[i];
                JBezierNoteCurve.Tied_draw(m_Tied_curves_parent, is_up_curve, tiedCurveInfo.start_note, tiedCurveInfo.end_note, m_building_box_height, m_musicXML_tenths);
                is_up_curve = !is_up_curve;
            }
        }
    }

    /// <summary>
    /// Groups curves by the start note's time in quarters, creating the list the first time a time
    /// is seen.
    /// </summary>
    private void add_curve_to_dictionary(SortedDictionary<double, List<CurveInfo>> quartesPos_Curves, JNoteData start_note, JNoteData end_note, bool is_tied)
    {
        CurveInfo curveInfo = new(start_note, end_note, is_tied);
        if (!quartesPos_Curves.ContainsKey(start_note.quarters_from_beginning))
        {
            List<CurveInfo> curves = new();
            curves.Add(curveInfo);
            quartesPos_Curves.Add(start_note.quarters_from_beginning, curves);
        }
        else
        {
            quartesPos_Curves[start_note.quarters_from_beginning].Add(curveInfo);
        }
    }

    /// <summary>
    /// Measures how far a let-ring note may extend, in quarters. It returns the distance to the
    /// first later note that is at least max_needed away or has the same pitch, whichever comes
    /// first. With no such note it returns the distance to the last note in the list. Example: a
    /// note at 4.0 followed by notes at 5 and 7, with 7 at the same pitch, gives 3. A let-ring note
    /// that is last in the list gives 0.
    /// </summary>
    private double get_letRing_max_length(List<JNoteData> all_notes_data, int letRingNoteIndex, double max_needed = 12)
    {
        int note_piano_key_number = all_notes_data[letRingNoteIndex].midi_number;
        double letRingNoteQuartersPos = all_notes_data[letRingNoteIndex].quarters_from_beginning;
        double lastNotePos = letRingNoteQuartersPos;
        for (int next_note_index = letRingNoteIndex + 1; next_note_index < all_notes_data.Count; next_note_index++)
        {
            JNoteData next_jnote = all_notes_data[next_note_index];
            lastNotePos = next_jnote.quarters_from_beginning;
            double notes_dist = lastNotePos - letRingNoteQuartersPos;
            if (notes_dist >= max_needed)
            {
                return notes_dist;
            }
            if (next_jnote.midi_number == note_piano_key_number)
            {
                return lastNotePos - letRingNoteQuartersPos;
            }
        }
        return lastNotePos - letRingNoteQuartersPos;
    }

    void remove_all_notes_toSkipBecauseOfTie()
    {
        // The grand-staff list and every non-null per-staff list are pruned the same way, so
        // tie-absorbed notes are gone from all of them.
        m_grand_staff_notes_data.RemoveAll(x => x.SkipBecauseOfTie);
        for (int h = 0; h < m_score_number_of_staves; h++)
        {
            if (m_staff_notes_data_list[h] != null)
            {
                m_staff_notes_data_list[h].RemoveAll(x => x.SkipBecauseOfTie);
            }
        }
    }
    /// <summary>
    /// Returns the highest slur number found on any note, or -1 when no note has slurs;
    /// add_slur_curves loops from 0 up to this value.
    /// </summary>
    static int get_max_slur_number(List<JNoteData> all_notes_data)
    {
        int max_slur_number = -1;
        foreach (JNoteData note in all_notes_data)
        {
            if (note.SlurList == null) continue;
            foreach (MusicXml.Domain.Slur slur in note.SlurList)
            {
                if (slur.slur_number > max_slur_number)
                {
                    max_slur_number = slur.slur_number;
                }
            }
        }
        return max_slur_number;
    }

    /// <summary>
    /// A single staff whose G-staff unique-note set holds exactly one entry turns the beginner flag
    /// on. Level index 0 otherwise turns it off, and any other case leaves it untouched.
    /// </summary>
    void set_is_beginners_program(int number_of_staves, int level_index)
    {
        bool record_is_beginner_program = GameDataManager.m_product_game_data.is_beginner_program;
      
        if ( number_of_staves == 1 && m_G_staff_unique_notes.Count == 1)
        {
            GameDataManager.m_product_game_data.is_beginner_program = true;
        }
        else if (level_index == 0)
        {
            GameDataManager.m_product_game_data.is_beginner_program = false;
        }
        // Saves the product data only when the flag actually changed, avoiding a write on every
        // call.
        if (record_is_beginner_program != GameDataManager.m_product_game_data.is_beginner_program)
        {
            GameDataManager.SaveGameDataJson(JFileDataType.Product);

        }
    }
}
