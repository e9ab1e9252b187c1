/*
 * Draws slurs and ties between notes as cubic Bezier curves built by BezierCurveRenderer.
 * Slur_draw and draw_tied_curve take their end point from the end note, while Tied_letRing_draw
 * uses a computed point to the right of a single note. All of them go through draw_bezier_curve2,
 * which raises or lowers both ends with get_slur_y_stem_addition, gets control points from
 * get_bezier_control_points and builds the GameObject. Every vertical offset scales with
 * building_box_height.
 */
using MusicXml.Domain;
using UnityEngine;

public static class JBezierNoteCurve
{
  /// <summary>
  /// Passes the end note's number, stem direction, world position and duration to
  /// draw_bezier_curve2. The returned GameObject has no parent, so the caller must place it in the
  /// scene hierarchy.
  /// </summary>
  public static GameObject Slur_draw(bool is_up_curve,
                                     JNoteData start_note,
                                     JNoteData end_note,
                                     float building_box_height,
                                     Color color,
                                     double musicXML_tenths,
                                     bool tied_curve_on_the_same_pos,
                                     bool is_tied_curve)
  {
    return draw_bezier_curve2(is_up_curve,
                              start_note,
                              building_box_height,
                              end_note.note_number,
                              end_note.stem_direction,
                              end_note.note_gobj.transform.position,
                              end_note.duration_in_quarters,
                              color,
                              musicXML_tenths,
                              tied_curve_on_the_same_pos,
                              is_tied_curve);
  }

  public static void Tied_draw(GameObject Tied_curves_parent,
                               bool is_up_curve,
                               JNoteData note_start_curve,
                               JNoteData end_note,
                               float building_box_height,
                               double musicXML_tenths)
  {
    // Any exception is logged at L3 and not rethrown, so a failing note leaves that tie undrawn
    // and drawing goes on.
    try
    {
      GameObject tied = draw_tied_curve(is_up_curve,
                                        note_start_curve,
                                        end_note,
                                        building_box_height,
                                        musicXML_tenths);
      tied.transform.SetParent(Tied_curves_parent.transform);
    }
    catch(System.Exception e)
    {
      Assets.Code.JLogger.Instance.JDebug_Error("Tied_draw: catch=" + e, null, Assets.Code.JLogger.WarningLevel.L3_Important);
    }
  }

  //===========
  public static void Tied_letRing_draw(GameObject Tied_curves_parent,
                                       JNoteData note,
                                       float m_building_box_height,
                                       double musicXML_tenths,
                                       int quarter_note_x_space)
  {
    // The result of is_stem_down is passed on as is_up_slur, so the curve bows upward exactly when
    // create_buildings reports a down stem.
    bool is_up_slur = create_buildings.is_stem_down(note.stem_direction, note.note_number);
    
    // the x position = end of note
    Vector3 endPoint = note.note_gobj.transform.position;
    // The end point lies half the note's duration to the right. For example, with 2 quarters and
    // quarter_note_x_space 40, endPoint.x becomes x + 40.
    float half_duration = (float)note.duration_in_quarters / 2f;
    endPoint.x = endPoint.x + quarter_note_x_space * half_duration;

    // The same note supplies both ends, and is_tied_curve is true, so the end height is replaced
    // with the start height and the curve stays level.
    GameObject slurs = draw_bezier_curve2(is_up_slur,
                                          note,
                                          m_building_box_height,
                                          note.note_number,
                                          note.stem_direction,
                                          endPoint,//end_note_pos
                                          note.duration_in_quarters,
                                          Color.black,
                                          musicXML_tenths,
                                          false, true);
    slurs.transform.SetParent(Tied_curves_parent.transform);
  }

  // create a tied curve (a small curve on top or bottom of the two notes. Tied curve are created by MusicXML <tied> tag.
  private static GameObject draw_tied_curve(bool is_up_curve,
                                            JNoteData start_note,
                                            JNoteData end_note,
                                            float building_box_height,
                                            double musicXML_tenths)
  {
    double end_note_pos = end_note.quarters_from_beginning;
    double note_start_curve_pos = start_note.quarters_from_beginning;

    // The tie is always drawn in black with is_tied_curve set, so its end height copies its start
    // height.
    return Slur_draw(is_up_curve,
                     start_note,
                     end_note,
                     building_box_height,
                     Color.black,
                     musicXML_tenths,
                     false, true);
  }
  
  // Draw the core Bezier curve
  private static GameObject draw_bezier_curve2(bool is_up_curve,
                                               JNoteData start_note,
                                               float building_box_height,
                                               int end_note_num,
                                               Note.StemDirection end_note_stem_dir,
                                               Vector3 end_note_pos,
                                               double end_note_duration,
                                               Color color,
                                               double musicXML_tenths,
                                               bool tied_curve_on_the_same_pos,
                                               bool is_tied_curve)
  {
    Vector3 start_position = start_note.note_gobj.transform.position;
    // Both endpoints are placed at z = -1, whatever the depth of the note objects.
    start_position = new Vector3(start_position.x, start_position.y, -1);
    Vector3 end_position = new Vector3(end_note_pos.x, end_note_pos.y, -1);
    
    start_position.y += get_slur_y_stem_addition(is_up_curve, start_note, building_box_height);
    if(is_tied_curve)
    {
      // The end copies the already offset start height, so a tie stays horizontal whatever the end
      // note's pitch.
      end_position.y = start_position.y;
    }
    else
    {
      end_position.y += get_slur_y_stem_addition(is_up_curve, end_note_num, end_note_stem_dir, end_note_duration, building_box_height);
    }

    // The start height is moved by one eighth of building_box_height, upward for an up curve and
    // downward otherwise. For example, with a height of 8 it moves by 1. The end point is not
    // moved, so the curve tilts.
    if(tied_curve_on_the_same_pos)
    {
      float up_or_down = 1.0f;
      if(!is_up_curve)
        up_or_down = -1.0f;
      start_position.y = start_position.y + up_or_down * building_box_height / 8;
    }
    Vector3 controlPoint1;
    Vector3 controlPoint2;
    // Control points are taken from the adjusted endpoints, so this call must come after every y
    // offset above.
    get_bezier_control_points(is_up_curve, start_position, end_position, out controlPoint1, out controlPoint2, building_box_height);
    return BezierCurveRenderer.CreateBezierCurve(start_position, end_position, controlPoint1, controlPoint2, 25, 0.6f, 1.8f, 0.6f, color);
  }
  
  private static void get_bezier_control_points(bool is_up_curve, Vector3 startPoint, Vector3 endPoint, out Vector3 controlPoint1, out Vector3 controlPoint2, float building_box_height)
  {
    float up_or_down = 1.0f;
    if(!is_up_curve)
      up_or_down = -1.0f;

    float curve_val = 1.0f;
    // The bulge grows with horizontal length and is clamped to the range 0.5 to 1. For example,
    // with a height of 10 and a length of 15, the value is 0.75 and each control point moves 3.75.
    // A length of 40 gives 2, clamped to 1, for a move of 5. A zero or negative length clamps to
    // 0.5.
    float length = endPoint.x - startPoint.x;
    curve_val = curve_val * length / (2 * building_box_height);
    if(curve_val > 1.0f) curve_val = 1.0f;
    if(curve_val < 0.5) curve_val = 0.5f;
    // Each control point sits directly above or below its own endpoint with the same offset, so
    // endpoints at the same height give a symmetric arch.
    controlPoint1 = startPoint;
    controlPoint1.y = controlPoint1.y + curve_val * up_or_down * building_box_height / 2;
    controlPoint2 = endPoint;
    controlPoint2.y = controlPoint2.y + curve_val * up_or_down * building_box_height / 2;
  }
  
  /// <summary>
  /// Pulls the note's number, stem direction and duration out of JNoteData for the overload below.
  /// </summary>
  private static float get_slur_y_stem_addition(bool is_up_slur, JNoteData note, float building_box_height)
  {
    return get_slur_y_stem_addition(is_up_slur, note.note_number, note.stem_direction, note.duration_in_quarters, building_box_height);
  }
  
  /// <summary>
  /// The unit is building_box_height / 8. A note of 4 or more quarters gets 1 unit. A stem on the
  /// curve's side gets 6 units, and every other case gets 1 unit. Values are negated for a downward
  /// curve. For example, with a height of 16 the unit is 2, so an up slur over an up-stemmed
  /// quarter note gets +12.
  /// </summary>
  private static float get_slur_y_stem_addition(bool is_up_slur, int note_number, Note.StemDirection stem_direction, double note_duration_in_quarters, float building_box_height)
  {
    float underest_leg_size = building_box_height / 8f;
    if(is_up_slur)
    {
      if (note_duration_in_quarters >= 4)
      {
        return underest_leg_size;
      }
      else if(create_buildings.is_stem_up(stem_direction, note_number))
      {
        return 6 * underest_leg_size;
      }
      else
      {
        return underest_leg_size;
      }
    }//if(is_up_slur) is false
    else
    {
      // This mirrors the upward branch, checking is_stem_down instead of is_stem_up, so the 6-unit
      // offset applies when the stem points toward the curve.
      if (note_duration_in_quarters >= 4)
      {
        return -underest_leg_size;
      }
      else if(create_buildings.is_stem_down(stem_direction, note_number))
      {
        return -6 * underest_leg_size;
      }
      else
      {
        return -underest_leg_size;
      }
    }
  }
}
