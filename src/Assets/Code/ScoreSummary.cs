using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Unity.Services.Analytics;


namespace Assets.Code
{
    /// <summary>
    /// Shows end-of-level results: four category lines slide in from the left one at a time, each
    /// one's weighted score counts up once it stops, then the total counts up. Start builds the UI
    /// once and OnEnable resets it for every later showing.
    /// </summary>
    public class ScoreSummary : MonoBehaviour
    {
        /// <summary>
        /// Index into m_achievements_texts of the line now sliding; Update advances it from 0 to 3
        /// and then stops.
        /// </summary>
        int m_achievement_text_currently_moved = 1;

        enum ScoreSummaryStage { MovingText = 1, Finished = 2 }
        ScoreSummaryStage   m_stage = ScoreSummaryStage.MovingText;

        /// <summary>
        /// The four lists and the weight array are parallel by index: correct, skipped, incorrect
        /// notes, incorrect duration. Reordering one without the others mismatches labels, counts
        /// and weights.
        /// </summary>
        List<TMP_Text> m_achievements_texts = new List<TMP_Text>(4);
        List<string> m_base_achievement_texts = new List<string>(4);  // list of strings (without numbers)

        List<TMP_Text> m_score_number_texts = new List<TMP_Text>(4);  // once achievements where counted, their corresponding score will appear here

        List<int> m_achievements_counts = new List<int>(4);  // achievemenst counts given by scoring 
        int [] m_score_for_each_achievement = new int[4] ;             // the amount that should be multiplied by the amount of number of achievements
        float  m_bg_panel_alpha;
        int    m_x_coord_to_stop_achievement_text;
        TMP_Text m_score_title;
        TMP_Text m_score_total;
        float    m_score_numbers_position_x;

        public GameObject m_bg_panel;  //  scoreAreaPanel









        /// <summary>
        /// Set only at the end of Start, so OnEnable skips its reset until the UI objects exist.
        /// </summary>
        bool m_start_init_finished = false ;


        // debug count
        double debug_total_telta_time  = 0;
        int  debug_num_of_delta_time_too_big = 0;
        int  debug_num_of_delta_time_good = 0;
        float  debug_max_delta_time = 0;     // a value which is way too limit, indicates that somehow Update was not called for this amount of time
        

        // Start is called before the first frame update
        void Start()
        {

            Debug.Log("ScoreSummary: Start() was called");


            // colors
            var green  = new Color32(42, 157, 143, 255);
            var orange = new Color32(231, 111, 81, 255);
            var yellow = new Color32(244, 162, 97,  255);
            var gold   = new Color32(233, 196, 106, 255);


            var correct_notes = GameObject.Find("MainGame/ScoreSummary_Canvas/CorrectNotes_text").GetComponent<TMP_Text>();
            correct_notes.color = green;


            // The extra category and score texts are copies of the scene's CorrectNotes text, so
            // they share its font, size and parent.
            var notes_skipped = JUtilities.duplicate_TMP(gameObject, correct_notes, orange, "Notes skipped:");
            var incorrect_notes = JUtilities.duplicate_TMP(gameObject, correct_notes, yellow, "Incorrect notes:");
            var incorrect_duration = JUtilities.duplicate_TMP(gameObject, correct_notes, gold, "Incorrect duration:");

            m_achievements_texts.Add(correct_notes);
            m_achievements_texts.Add(notes_skipped);
            m_achievements_texts.Add(incorrect_notes);
            m_achievements_texts.Add(incorrect_duration);


            m_base_achievement_texts.Add("Correct notes: ");
            m_base_achievement_texts.Add("Notes skipped: ");
            m_base_achievement_texts.Add("Incorrect notes: ");
            m_base_achievement_texts.Add("Incorrect duration: ");



            // calculate where achievement text should stop (after canvas's center)
            float panel_width = gameObject.GetComponent<RectTransform>().rect.width;
            float correct_notes_width = correct_notes.gameObject.GetComponent<RectTransform>().rect.width;
            // Left edge that centres the label in the panel, pulled back 100 units. For example, a
            // panel 1920 wide and a label 600 wide give (1920-600)/2 - 100 = 560.
            m_x_coord_to_stop_achievement_text = (int)Mathf.Round((panel_width - correct_notes_width) / 2f);
            m_x_coord_to_stop_achievement_text -= 100; // small adjustment 


            // create texts where achievements count and scrore will appear
            for (int ii = 0; ii < 4; ii++)
            {
                var new_tmp = JUtilities.duplicate_TMP(gameObject, correct_notes, Color.white, "");
                JUtilities.set_UI_gobj_width_and_height(new_tmp.gameObject, 150, 50);
                m_score_number_texts.Add(new_tmp);
            }

            // calculate where score numbers should start (after canvas's center)
            m_score_numbers_position_x = m_x_coord_to_stop_achievement_text + correct_notes_width;

            // create title Score text
            m_score_title = JUtilities.duplicate_TMP(gameObject, correct_notes, Color.white, "Score");
            m_score_title.fontStyle |= FontStyles.Bold | FontStyles.Underline;       // FontStyles is a bit flag enum 
            JUtilities.set_UI_gobj_width_and_height(m_score_title.gameObject, 150, 50);
            JUtilities.set_anchored_position(m_score_title.gameObject, -500, -70);   // initial position left of where it ts goingto end moving 

            // create Total Score text
            m_score_total = JUtilities.duplicate_TMP(gameObject, correct_notes, Color.white, "Total: ");
            m_score_total.fontStyle |= FontStyles.Bold;       // FontStyles is a bit flag enum 
            JUtilities.set_anchored_position(m_score_total.gameObject, -800, -420);   // initial position left of where it is going to end moving 



            // Start must reset this to 0 as well, because the field initialiser sets it to 1.
            m_achievement_text_currently_moved = 0; // m_achievements_texts[0] is animated at all times, this variable saves the already animated ones

            m_bg_panel_alpha = 0;


            // Rows begin at y = -140 and step down 70 each, giving -140, -210, -280, -350. Score
            // numbers sit at their final x, while labels start at -370 and slide right.
            set_texts_initial_position(m_score_number_texts, m_score_numbers_position_x, -140, -70);  // numerrical score sum fields
            set_texts_initial_position(m_achievements_texts, -370, -140, -70);                          // text achievements fields (move from left outside screen)

            // fill score calculation array
            m_score_for_each_achievement[0] =  1;  // correct notes
            // Each penalty weight multiplies a count. For example, 40 correct, 2 skipped, 1
            // incorrect and 3 duration errors give 40 - 10 - 5 - 3 = 22.
            m_score_for_each_achievement[1] = -5;  // notes skipped
            m_score_for_each_achievement[2] = -5;  // ncorrect notes
            m_score_for_each_achievement[3] = -1;  // incorrect duration

            // Counts are read from GameScore here and again in OnEnable, so every showing reflects
            // the score current at that moment.
            fill_achievements_list(m_achievements_counts);


            set_texts_text();


            m_start_init_finished = true;
        }


        void OnEnable()
        {

            // The first enable happens before Start has built the texts, and the references used
            // below would still be null.
            if (!m_start_init_finished)     // to avoid first call by Scene Manager
            {
                return;
            }

            Debug.Log("ScoreSummary: OnEnable() was called");

            // Only the labels, title and total go back to the left. Score number texts stay in
            // place and are just blanked by set_texts_text.
            m_achievement_text_currently_moved = 0; // m_achievements_texts[0] is animated at all times, this variable saves the already animated ones
            m_bg_panel_alpha = 0;
            m_stage = ScoreSummaryStage.MovingText;

            fill_achievements_list(m_achievements_counts);

            // bring back to initial position 
            set_texts_initial_position(m_achievements_texts, -370, -140, -70);                        // text achievements fields (move from left outside screen)

            JUtilities.set_anchored_position(m_score_title.gameObject, -500, -70);   // initial position left of where it ts goingto end moving 
            JUtilities.set_anchored_position(m_score_total.gameObject, -800, -420);   // initial position left of where it is going to end moving 

            set_texts_text();

            debug_total_telta_time = 0;
            debug_num_of_delta_time_too_big = 0;
            debug_num_of_delta_time_good = 0;
        }



        void set_texts_text()
        {

            // The loop indexes score texts by the label count, so at least four must exist.
            if (m_score_number_texts.Count < 4)  // safty
            {
                return;
            }

            for (int ii= 0; ii<  m_achievements_texts.Count; ii ++)
            {
                // The label shows the raw count; the weighted score appears next to it only once
                // counting starts.
                m_achievements_texts[ii].text = m_base_achievement_texts[ii] + m_achievements_counts[ii].ToString();
                m_score_number_texts[ii].text = "";
            }

            m_score_total.text = "Total: ";
        }



        static void fill_achievements_list(List<int> achievements_counts)
        {
            var final_score = GameScore.get_score();
            achievements_counts.Clear();
            achievements_counts.Add(final_score.m_correct_notes);
            achievements_counts.Add(final_score.m_note_skipped);
            achievements_counts.Add(final_score.m_incorrect_notes);
            achievements_counts.Add(final_score.m_incorrect_duration);
        }



        /// <summary>
        /// y_delta is added once per text, so a negative value stacks the texts downward from y.
        /// </summary>
        void set_texts_initial_position(List<TMP_Text> texts, float x, float y, float y_delta)    // remember the 0,0 placement is on the center
        {
            foreach (var txt in texts)
            {
                JUtilities.set_anchored_position(txt.gameObject, x, y);
                y = y + y_delta;
            }

        }



        void Update()
        {
            if (m_stage == ScoreSummaryStage.Finished)    // nothing to do
            {
                return;
            }

            move_text_if_didint_reach_target(m_score_title, m_score_numbers_position_x);
            move_text_if_didint_reach_target(m_score_total, m_score_numbers_position_x);


            JUtilities.set_CanvasGroup_alpha(m_bg_panel, m_bg_panel_alpha);
            // Alpha rises 0.001 per frame, not per second, so the fade speed depends on frame
            // rate; from 0 it passes 0.3 after about 300 frames.
            if (m_bg_panel_alpha < 0.3f)                // do not go over 0.3f !!
            {
                m_bg_panel_alpha += 0.001f;             // animate raise of bg
            }

            // Only one label moves per frame. The next starts sliding in the frame after the
            // previous one reaches its stop x.
            var text_to_change = m_achievements_texts[m_achievement_text_currently_moved];
  

            var pos = JUtilities.get_TMP_anchored_position(text_to_change);
            if (pos.x >= m_x_coord_to_stop_achievement_text)  // stopped, start animating counting of that field
            {
                // If no frame fell under the 0.1 s limit, the good count is 0 and the logged
                // average divides by zero, giving NaN or infinity rather than an exception.
                Debug.Log($"m_achievement_text_currently_moved={m_achievement_text_currently_moved}  average delta time={Math.Round(debug_total_telta_time * 1000 / debug_num_of_delta_time_good,1)} debug_num_of_delta_time_good={debug_num_of_delta_time_good} debug_num_of_delta_time_too_big={debug_num_of_delta_time_too_big}  debug_max_delta_time={debug_max_delta_time}");

                var score_sum = m_achievements_counts[m_achievement_text_currently_moved] * m_score_for_each_achievement[m_achievement_text_currently_moved];

                // Counting lasts 1 to 5 seconds depending on the size of the weighted score.
                var duration = get_animation_duration_in_seconds(score_sum, 1, 5);
                StartCoroutine(animate_number_counting(m_score_number_texts[m_achievement_text_currently_moved], score_sum, duration));

                // Finished is set right after the last label arrives, so Update stops moving the
                // title and total from then on. They reach their target only if they got there
                // during the label slides.
                if (m_achievement_text_currently_moved >= m_achievements_texts.Count -1)    // last achievement finished. now it's time to move score title and score value
                {
                    m_stage = ScoreSummaryStage.Finished;

                    // animate total
                    m_achievement_text_currently_moved = 0;
                    var total_score = get_total_score(m_achievements_counts, m_score_for_each_achievement); 
                    var duration_total = get_animation_duration_in_seconds(total_score, 1, 3);
                    StartCoroutine(animate_number_counting(m_score_total, total_score, duration_total, "Total: "));
                }
                else
                {
                    m_achievement_text_currently_moved++;
                }
            }
            else   // not yet reached target
            {
                move_text_if_didint_reach_target(text_to_change, m_x_coord_to_stop_achievement_text);
            }
        }


        void move_text_if_didint_reach_target(TMP_Text txt, float target_x)
        {
            var pos = JUtilities.get_TMP_anchored_position(txt);
            if (pos.x >= target_x)    // reached
            {
                return;
            }

            var delta_time = Time.deltaTime;
            // Speed is 200 units per second; at 60 fps that is about 3.3 units per frame.
            var delta_x = 200 * delta_time;


            // debug measurements time
            if (delta_time > 0.1f)  // actual delta time was something like 0.39 and recently became 1.88 !!!   I print these events to the console.
            {
                // A frame longer than 0.1 s moves only 1 unit, so a stall slows the slide rather
                // than making the text jump.
                delta_x = 1;   // so won't run at a super speed
                debug_num_of_delta_time_too_big++;

                if (delta_time > debug_max_delta_time)
                    debug_max_delta_time = delta_time;
            }
            else
            {
                debug_num_of_delta_time_good++;
                debug_total_telta_time = debug_total_telta_time + delta_time;
            }




            // Clamping lands the text exactly on target_x, which the >= arrival checks rely on.
            if (pos.x + delta_x >= target_x)  // don't trespass target!
            {
                delta_x = target_x - pos.x;
            }


            JUtilities.move_TMP_anchored_position(txt, delta_x, 0);
        }


        /// <summary>
        /// Weighted sum over all categories; it can be negative when penalties outweigh correct
        /// notes.
        /// </summary>
        int get_total_score(List<int> achievements_counts, int[] score_for_each_achievement)
        {
            int score_sum = 0;
            for (int ii = 0; ii < achievements_counts.Count; ii ++)
            {
                score_sum = score_sum + (achievements_counts[ii] * score_for_each_achievement[ii]);
            }

            return score_sum;
        }


        /// <summary>
        /// Returns roughly one second per 10 points of magnitude, kept within [min, max]. For
        /// example, -37 gives 3; 5 gives min; 120 with max 5 gives 5.
        /// </summary>
        int get_animation_duration_in_seconds(int score, int min_duration, int max_duration)
        {
            if (score < 0)
            {
                score = -1 * score;   // make - to +
            }

            int calculated_val = score/10;

            if (calculated_val <= min_duration)
            {
                return min_duration;
            }
            else if (calculated_val <= max_duration)
            {
                return calculated_val;
            }
            else
            {
                return max_duration;
            }
        }


        IEnumerator animate_number_counting(TMP_Text tMP_Text, int num, int duration_in_seconds, string prefix = "")
        {
            // Uses wall-clock time instead of Time.deltaTime, so the counting keeps going
            // regardless of timeScale.
            var start_time = DateTime.UtcNow;
            while (true)
            {
                var duration = DateTime.UtcNow - start_time;
                float dt_total_seconds = (float)duration.TotalSeconds;
                if (dt_total_seconds >= (float)duration_in_seconds)
                {
                    break;
                }

                var faction = dt_total_seconds / duration_in_seconds;
                // Casting to int truncates toward zero, so negative scores count down from 0
                // toward num.
                tMP_Text.text = prefix + ((int)(faction * (float)num)).ToString();
                yield return null;
            }

            // - final set to avoid fraction cut
            tMP_Text.text = prefix + num.ToString();
        }



        public void next_was_pressed()
        {
            // Both buttons set this stage first; one then opens the level map, the other starts a
            // level directly.
            car.m_game_stage = car.GameStage.PrepareForNextLevel;

            Debug.Log("next level was pressed");
            LevelManager.Instance.switch_to_LevelMap();
        }


        // called when a level ended and player pressed Next button to immediately play the next level
      
        public void next_was_pressed_auto_advance_to_next_level()
        {
            car.m_game_stage = car.GameStage.PrepareForNextLevel;

            Debug.Log("next level was pressed");


            // On the last level the index is left unchanged, so the same level starts again.
            if (LevelManager.isLastLevel(GameDataManager.GetSubPlayer().current_played_levelIndex))  // is last levle
            {
                all_levels_were_finished();
            }
            else
            {
                // Advances the player's level index before start_level reads it back below.
                LevelManager.update_game_level(GameDataManager.GetSubPlayer().current_played_levelIndex + 1, true);
            }

            LevelManager.Instance.start_level(GameDataManager.GetSubPlayer().current_played_levelIndex);
        }


        void all_levels_were_finished()
        {
        }
    }
}
