using System.Collections.Generic;
using UnityEngine;

// create terrain.

// can also concatenate X blocks on same line.
public class CreateCity : MonoBehaviour
{
  [SerializeField] public TerrainData m_terrain_data;
  public List<GameObject> m_city_parts = new(30);
  private List<GameObject> m_terrain_blocks = new(100);
  /// <summary>
  /// Index of the block whose far edge the camera has to pass next; it advances by one per switch.
  /// </summary>
  private int m_current_active_terrain_block;
  private float m_terrain_block_x_width;
  private int m_road_start_x_offset = 160;
  private int m_terrain_start_x_offset = 200;
  private float m_next_x_location_to_switch_terrain_blocks;

  public void init_level(int level_number)
  {
    // Rounds the street length to the nearest whole unit, e.g. 812.6 gives 813. The terrain then
    // adds 200 for the part left of the origin.
    int terrain_length = (int)(create_buildings.m_street_x_length + 0.5);
    terrain_length += m_terrain_start_x_offset;
    // Terrain starts at x = -200 so it covers the area behind the road and street start.
    create_terrain(terrain_length, m_terrain_data, new Vector3(-m_terrain_start_x_offset, 0, -52), new Vector3(1, 0, 0), new Vector3(1, 1, 1));
    create_road();

  }

  // Update is called once per frame
  private void Update()
  {
    switch_terrain_block(camera_script.m_camera_x_position);
  }

  private void create_road()
  {

    // calculate road_length
    Vector3 road_initial_position = new Vector3(-m_road_start_x_offset, 0, -70);

    // prefab parts to concatenate
    List<string> road_prefab_names = new()
    {
      "Road_3A+4"
    };
    List<int> road_prefab_pattern = new()
    {
      0
    }; // blocks order to concatenate.    


    // scale of each prefab
    Vector3 road_scale_1_1_2 = new Vector3(2, 2f, 3);
    List<Vector3> real_scale = new() { road_scale_1_1_2 };

    // rotation angle for each prefab
    List<float> rotation_angle = new() { 0, 90f }; //index 0 is for the prefab index 0 and so on
    List<Vector3> rotation_vector = new() { Vector3.zero, Vector3.up }; // vector to use in the rotation.

    Vector3 concat_advancement_axis = new(1, 0, 0);

    // The road starts at -160, and concatenate_prefabs adds that offset back to the target length.
    concatenate_prefabs(road_prefab_names, road_prefab_pattern, (int)(create_buildings.m_street_x_length + 0.5), road_initial_position, concat_advancement_axis,
        real_scale, rotation_angle, rotation_vector);


  }

  public void show_terrain(List<int> blocks)
  {
    foreach (int block_index in blocks)
    {
      m_terrain_blocks[block_index].SetActive(true);
    }
  }

  public void hide_terrain()
  {
    for (int child_index = 0; child_index < m_terrain_blocks.Count; child_index++)
    {
      GameObject child = m_terrain_blocks[child_index];
      if (child.activeSelf)
      {

        child.SetActive(false);
      }
    }
  }

  private void switch_terrain_block(float camera_x_position)
  {
    // Only one block switch happens per frame, even when the camera jumps past several thresholds.
    if (camera_x_position < m_next_x_location_to_switch_terrain_blocks)
      return;

    if (m_current_active_terrain_block >= m_terrain_blocks.Count) return;

    // The threshold moves by one block width, e.g. start -200 and width 100 give switches at -200,
    // -100, 0 and so on.
    m_next_x_location_to_switch_terrain_blocks += m_terrain_block_x_width;

    // switch

    // enable next block
    if (m_current_active_terrain_block + 1 < m_terrain_blocks.Count)
    {
      GameObject next_terrain_block = m_terrain_blocks[(m_current_active_terrain_block + 1)];

      if (next_terrain_block != null) next_terrain_block.SetActive(true);
    }
    // disable block-2 (still active) 
    if (m_current_active_terrain_block >= 2 && m_current_active_terrain_block < m_terrain_blocks.Count)
    {
      GameObject terrain_block_to_disable = m_terrain_blocks[m_current_active_terrain_block - 2];

      if (terrain_block_to_disable != null) terrain_block_to_disable.SetActive(false);
    }

    m_current_active_terrain_block++;

  }

  public void restart_terrain()
  {

    m_current_active_terrain_block = 0;
    // Matches the terrain start x from init_level, so the first switch happens at once.
    m_next_x_location_to_switch_terrain_blocks = -m_terrain_start_x_offset;

    // Only block 0 is turned on here. Other blocks keep their current state, so call hide_terrain
    // first to clear them.
    m_terrain_blocks[0].SetActive(true);
  }

  // startting from start_position, advance axis_blocks_advancement to concatenate another blocks in same size.
  private void create_terrain(int length, TerrainData terrain_data, Vector3 start_position, Vector3 axis_blocks_advancement, Vector3 scale)
  {
    try
    {
      // bucket to hold all blocks of terrains


      m_terrain_blocks.Clear();

      Vector3 prev_position = start_position;

      m_current_active_terrain_block = 0;
      m_terrain_block_x_width = terrain_data.bounds.size.x;
      m_next_x_location_to_switch_terrain_blocks = start_position.x;

      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      sb.Append(string.Format("Stat x={0}; ", start_position.x));

      // A cap of 1000 blocks stops the loop if the block size is zero or the axis never reaches
      // the length.
      for (int blocks = 0; blocks < 1000; blocks++)
      {
        // Checked before creating a block, so the last block may reach past the length.
        if (did_we_reached_target_length(length, start_position, prev_position))
          break;

        GameObject t = UnityEngine.Terrain.CreateTerrainGameObject(terrain_data);

        t.transform.SetParent(create_buildings.m_terrain_parent.transform);

        m_terrain_blocks.Add(t);

        if (blocks != 0)
        {
          // Only the first block starts active; switch_terrain_block turns on the rest as the
          // camera moves.
          t.SetActive(false); // start in inactive state.
        }

        // to move my terrain by a built -in function, we need to use the Translate(), 
        // -1 .min will move the whole course -min 
        t.transform.Translate(-1f * terrain_data.bounds.min);
        t.transform.localScale = scale;
        Vector3 t_size = terrain_data.bounds.size;

        t.transform.Translate(prev_position);

        // Advances by the block size along the unit axis, e.g. axis (1,0,0) and width 100 move x
        // by 100.
        prev_position = prev_position + new Vector3(t_size.x * axis_blocks_advancement.x, t_size.y * axis_blocks_advancement.y, t_size.z * axis_blocks_advancement.z);
        sb.Append(string.Format("blok {0} end x={1}; ", blocks, prev_position.x));

      }

      Debug.Log(sb.ToString());
    }

    catch (System.Exception ex)
    {
      Debug.Log($"catch in create_terrain() ex={ex}");
    }

  }

  // concatenate bi-dimentional gameobjects following the prefabs and the x,y axis advancement axis.
  // Actually buggy and supporting only the floor legacy game approach.
  // Try to simplify this for new games.
  private void concatenate_prefabs(List<string> prefab_names, List<int> prefab_pattern, int building_street_length,
      Vector3 initial_position, Vector3 axis_blocks_advancement, List<Vector3> prefabs_scale,
      List<float> rotation_angle, List<Vector3> rotation_vector)
  {

    Vector3 prev_position = initial_position;


    // The road begins at -160, so the distance covered must include that offset to reach the
    // street end.
    int target_position_length = building_street_length + m_road_start_x_offset;

    int number_of_blocks_limit = 1000;

    int blocks = 0;
    while (blocks < number_of_blocks_limit)
    {
      // Walks the whole pattern again on each pass of the while loop. The inner break only leaves
      // the foreach, so the length is checked again after it.
      foreach (int p in prefab_pattern)
      {
        // A null result ends all road creation, leaving only the blocks placed so far.
        GameObject parent = JUtilities.get_GameObject(m_city_parts, prefab_names[p], true);

        if (parent == null)
          return;

        parent.transform.SetParent(create_buildings.m_road_parent.transform);

        if (rotation_angle[p] != 0)
        {
          // Adds the rotation to the current rotation. An angle of 0 skips it.
          parent.transform.rotation = parent.transform.rotation * Quaternion.AngleAxis(angle: rotation_angle[p], rotation_vector[p]);
        }

        MeshRenderer mr = parent.GetComponent<MeshRenderer>();

        parent.transform.Translate(-1f * mr.bounds.min);
        parent.transform.localScale = prefabs_scale[p];
        // Bounds are read after scaling, so the next piece starts at the scaled width.
        Vector3 real_size = mr.bounds.size;
        parent.transform.Translate(prev_position);

        prev_position = prev_position + new Vector3(real_size.x * axis_blocks_advancement.x, real_size.y * axis_blocks_advancement.y, real_size.z * axis_blocks_advancement.z);

        blocks++;

        if (did_we_reached_target_length(target_position_length, initial_position, prev_position))
          break;
      }

      if (did_we_reached_target_length(target_position_length, initial_position, prev_position))
        break;
    }

  }

  /// <summary>
  /// True when any one axis has covered the length; growth on y or z also ends the loop.
  /// </summary>
  private bool did_we_reached_target_length(int length, Vector3 initial_position, Vector3 current_position)
  {
    if (current_position.x - initial_position.x >= length)
      return true;

    if (current_position.y - initial_position.y >= length)
      return true;

    if (current_position.z - initial_position.z >= length)
      return true;

    return false;
  }

  // return the gameobject size affected by the sacale.
  private Vector3 concatenate_prefabs_x_axis(string prefab_name, float width_z, int num_of_blocks, Vector3 initial_position)
  {


    GameObject prefab = JUtilities.get_GameObject(m_city_parts, prefab_name, false);

    if (prefab == null)
    {
      return Vector3.zero;
    }

    MeshRenderer prefab_renderer = prefab.GetComponent<MeshRenderer>();

    // can't do nothing without the component MeshRenderer which holds the size.
    if (prefab_renderer == null)
    {
      return Vector3.zero;
    }

    // reset scale to 1 to return the object to the original size in case it was changed before.
    prefab.transform.localScale = Vector3.one;

    Vector3 real_size = prefab_renderer.bounds.size;

    // can we change the scale?
    if (width_z > 0)
    {
      // how much do we actually need to multiply the original size to get the target size.
      float difference_in_size = width_z / real_size.z;

      Vector3 new_scale = new Vector3(difference_in_size, difference_in_size, difference_in_size);

      prefab.transform.localScale = new_scale;
      real_size = prefab_renderer.bounds.size;
    }

    float prefab_original_width_x = real_size.x;

    // multiply it for the loop and move it.
    for (int blocks = 0; blocks < num_of_blocks; blocks++)
    {
      GameObject go = Instantiate(prefab);
      go.transform.SetParent(create_buildings.m_road_parent.transform);
      // Copies are placed side by side along x, one scaled width apart.
      go.transform.Translate((blocks * prefab_original_width_x) + initial_position.x, initial_position.y, initial_position.z);
    }

    return real_size;
  }

}
