using MusicXml.Domain;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Expands repeat signs in place so each part's measure list reads in played order.
/// </summary>
public static class UnfoldScore
{
  public static void UnfoldRepeatSign(Score score)
  {
    // This must run first, because get_ending_end_index and get_repeat_measures read
    // RepeatCopyBelongTo.
    decide_for_each_measure_the_repeatCopy_it_belongs(score);

    foreach (var part in score.Parts)
    {
      int repeat_start_i = 0;

      for (int i = 0; i < part.Measures.Count; i++)
      {
        Measure measure = part.Measures[i];
        // repeat_start_i starts at 0, so a backward repeat with no forward sign before it repeats
        // from the first measure, or from the measure after the last unfolded section.
        if(measure.RepeatForward)
        {
          repeat_start_i = i;
        }

        // A count below 2 leaves the measures as they are.
        if (measure.RepeatBackwardTimes >= 2)
        {
          // get repeat end index
          int repeat_end_i = get_ending_end_index(part, i);

          // This is -1 when the next measure holds no ending, so the section ends at the backward
          // repeat itself.
          if (repeat_end_i == -1)
          {
            repeat_end_i = i;
          }

          // get the repeat measures
          List<Measure> repeat2_measures = unfold_repeat_section(part.Measures, repeat_start_i, repeat_end_i, measure.RepeatBackwardTimes);
          
          // replace the orig measures with the unfolded ones
          part.Measures.RemoveRange(repeat_start_i, repeat_end_i - repeat_start_i+1);
          part.Measures.InsertRange(repeat_start_i, repeat2_measures);

          // Example: start 2, end 5, times 2, no endings gives 8 measures at 2..9. i becomes 9 and
          // the loop goes on at 10.
          i = repeat_start_i + repeat2_measures.Count - 1; //move i to the end of the repeated bar
          repeat_start_i = i + 1;
        }
      }
    }
        
  }


  /// <summary>
  /// Returns the last of the consecutive ending measures after i, stopping at a measure with no
  /// ending or at a forward repeat. Returns -1 if there are none.
  /// </summary>
  private static int get_ending_end_index(Part part, int i)
  {
    //for each measure after i
    int repeat_end_i = -1;
    for (int j = i+1; j < part.Measures.Count; j++)
    {
      Measure measure = part.Measures[j];

      if (measure.RepeatCopyBelongTo == null)
        break;
      if (measure.RepeatForward)
        break;
      repeat_end_i = j;
    }

    return repeat_end_i;

  }

  private static void delete_measures_that_were_used_as_endings(List<Measure> measure_list, int start_ending_index)
  {
    int end_ending_index = -1;

    for (int j = start_ending_index; j < measure_list.Count; j++)
    {
      Measure measure = measure_list[j];

      if (measure.RepeatCopyBelongTo == null)
        break;
      if (measure.RepeatForward)
        break;
      
      end_ending_index = j;
    }

    if (end_ending_index != -1)
      measure_list.RemoveRange(start_ending_index, end_ending_index - start_ending_index + 1);
  }

  /// <summary>
  /// Gives each measure inside an ending every repeat number whose ending is open at it.
  /// </summary>
  private static void decide_for_each_measure_the_repeatCopy_it_belongs(Score score)
  {
    //mark for each measure which repeat it belongs
    foreach (var part in score.Parts)
    {
      HashSet<int> repeatNumbers_beforeBarLine_of_last_measure = new HashSet<int>(); //for the last measure of the repeat section

      for (int i=0; i< part.Measures.Count; i++)
      {
        Measure measure = part.Measures[i];

        if (measure.RepeatEndingStart != null)
        {
          //we need to be inclusive til the end, because we need to repeat also the ending(like 1,2 4 5 6), but 1,2 in different measures
          //it should be now: 3 4 5 6
          repeatNumbers_beforeBarLine_of_last_measure.UnionWith(measure.RepeatEndingStart);
        }

        foreach (int num in repeatNumbers_beforeBarLine_of_last_measure)
        {
          if (measure.RepeatCopyBelongTo == null)
            measure.RepeatCopyBelongTo = new List<int>();

          measure.RepeatCopyBelongTo.Add(num);
        }

        if (measure.RepaeatEndingEnd != null)
        {
          // Removed only after marking, so the measure that closes an ending still holds its
          // numbers.
          repeatNumbers_beforeBarLine_of_last_measure.ExceptWith(measure.RepaeatEndingEnd);
        }
      }
    }
  }

  private static List<Measure> unfold_repeat_section(List<Measure> orig_measures, int repeat_start_i, int repeat_end_i, int repeatBackwardTimes)
  {
    List<Measure> orig_measures2 = new List<Measure>();

    for (int repeat_number = 1; repeat_number<= repeatBackwardTimes; repeat_number ++)
    {
      //add only the measures that have no endings at all OR have section with this repeat number
      List<Measure> repeat2_measures= get_repeat_measures(repeat_number, orig_measures, repeat_start_i, repeat_end_i);

      // Only the copies made for the final pass get IsLastRepeatCopy.
      if(repeat_number == repeatBackwardTimes)
      {
        mark_as_last_repeat_copy(repeat2_measures); //because it was only marked in the original measures
      }

      orig_measures2.AddRange(repeat2_measures);
    }

    return orig_measures2;
  }

  private static void mark_as_last_repeat_copy(List<Measure> repeat2_measures)
  {
    foreach (var measure in repeat2_measures)
      measure.IsLastRepeatCopy = true;
  }

  private static List<Measure> get_repeat_measures(int repeat_number, List<Measure> orig_measures, int repeat_start_i, int repeat_end_i)
  {
    List<Measure> repeat2_measures = new List<Measure>();

    for (int i=repeat_start_i; i<=repeat_end_i; i++)
    {
      Measure measure = orig_measures[i];

      // Measures without endings go into every pass, while ending measures go only into passes
      // they hold. With ending 1 at m5, ending 2 at m6 and times 2, pass 1 takes m5 and pass 2
      // takes m6.
      if (measure.RepeatCopyBelongTo == null || measure.RepeatCopyBelongTo.Contains(repeat_number))
      {
        // New objects per pass, so the flag set on the final pass stays off the earlier passes.
        Measure copy_measure = new Measure(measure);
        repeat2_measures.Add(copy_measure);
      }
    }

    return repeat2_measures;
  }
}
