/*
 * Builds wheels from a prefab under a parent object and rolls them as it moves along x.
 * create_4_wheels places one larger and two smaller wheels at offsets worked out from the piano's
 * position and size. Each add_wheel appends the instance and its measured tyre size at matching
 * indices of the two public lists. turn_wheels_according_to_move_x takes such lists and spins each
 * wheel about the left axis by an amount proportional to the move divided by the radius.
 */
using System.Collections.Generic;
using UnityEngine;

public class Wheels : MonoBehaviour {

  public GameObject m_wheel_prefab;

  /// <summary>
  /// The capacity of 4 is only a starting size. Each create_4_wheels call appends to these lists
  /// without clearing them.
  /// </summary>
  public List<GameObject> m_4_wheels_gobj = new List<GameObject>(4);
  public List<Vector3> m_wheels_sizes = new List<Vector3>(4);
  public void create_4_wheels(Vector3 piano_location, Vector3 piano_size, GameObject parent_gobj) 
  {
    // Without a prefab it logs and returns, leaving both lists unchanged.
    if (m_wheel_prefab == null)
    {
      Assets.Code.JLogger.Instance.JDebug_Error("m_wheel_prefab==null", null, Assets.Code.JLogger.WarningLevel.L3_Important);
      return;
    }

    Vector3 long_size = new Vector3(0.3f, 0.6f, 0.6f);
    Vector3 short_size = new Vector3(0.3f, 0.3f, 0.3f);

    // The x offsets scale with 80% of half the piano width. For example, a width of 2 gives -0.5
    // for this wheel and 1.0 for the other two.
    add_wheel(piano_location, piano_size, long_size, -piano_size.x/2*0.8f +0.3f, 0.15f, -piano_size.z / 2 + 0.1f, -90, parent_gobj);
    add_wheel(piano_location, piano_size, short_size, piano_size.x / 2 * 0.8f + 0.2f, 0.15f, -piano_size.z / 2 + 0.24f, -90, parent_gobj);
    add_wheel(piano_location, piano_size, short_size, piano_size.x / 2 * 0.8f + 0.2f, 0.15f, piano_size.z / 2 +0.43f, +90, parent_gobj);
  }

  private void add_wheel(Vector3 piano_location, Vector3 piano_size, Vector3 scale_vec, float translate_x, float translate_y, float translate_z, float angle, GameObject parent_gobj)
  {
    Quaternion rot = Quaternion.AngleAxis(angle, Vector3.up);
    // Created at the origin, then placed only after its size is measured.
    GameObject wheel_gobj = Instantiate(m_wheel_prefab, Vector3.zero, rot);
    wheel_gobj.transform.SetParent(parent_gobj.transform);
    wheel_gobj.transform.localScale = scale_vec;

    //get original size (not multiplied)
    Vector3 orig_wheel_size = JUtilities.GameObject_get_size(JUtilities.GameObject_get_son(wheel_gobj, "Tyre_Lod0"));
    m_wheels_sizes.Add(orig_wheel_size);

    // Height ignores the piano's y: half the measured tyre height plus 0.15 above world zero.
    Vector3 wheel_location = new Vector3(piano_location.x + translate_x, orig_wheel_size.y / 2 + translate_y, piano_location.z + translate_z);
    wheel_gobj.transform.position = wheel_location;
    m_4_wheels_gobj.Add(wheel_gobj);
  }


  public static void turn_wheels_according_to_move_x(float move_x, List<GameObject> wheels_gobj_list, List<Vector3> wheel_sizes) 
  {
    Vector3 move_vec = new Vector3(move_x, 0, 0);

    for (int i=0; i< wheels_gobj_list.Count; i ++)
    {
      GameObject gobj = wheels_gobj_list[i];
      float rotation_dir = 1;

      // Indices 2 and up spin the other way; in create_4_wheels, index 2 is the wheel turned +90
      // instead of -90.
      if (i >= 2)
      {
        rotation_dir = -1;
      }
      // Takes half the z size as the radius, so wheel_sizes needs an entry for every wheel in the
      // list.
      turn_wheel(gobj, move_x, wheel_sizes[i].z / 2, rotation_dir);
    }
  }


  private static void turn_wheel(GameObject gobj, float move_x, float wheel_radius, float turn_direction) 
  {
    // The angle is in degrees and grows with 3 times the move over the radius. For example, a move
    // of 0.1 with radius 0.25 gives 1.2 degrees.
    float angle_to_turn = 3*move_x / wheel_radius * turn_direction;
    gobj.transform.rotation *= Quaternion.AngleAxis(angle_to_turn, Vector3.left);
  }


}
