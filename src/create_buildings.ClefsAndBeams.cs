/*
 * Places clef models on a staff and turns the MusicXML notes of one measure into drawn notes and
 * beams, moving the horizontal position and the elapsed time forward as it goes. process_note
 * handles each note in turn. It registers the beams that begin at the note, draws the note through
 * add_note_main, then draws and retires the beams that end or hook there. Open beams live in a
 * caller-owned dictionary keyed by beam number. Beam 1 must be open for higher-numbered beams and
 * hooks to be drawn, and entries are removed only after the ending note's beams are drawn. Beam
 * geometry comes from get_beam_data, which scans ahead to the ending note and derives stem
 * direction and slope from diatonic step numbers given by get_note_number.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using MusicXml.Domain;
using UnityEngine;

public partial class create_buildings : MonoBehaviour
			{
				/// <summary>
				/// Returns the placed clef object, or null when the clef data, its prefab name or
				/// the prefab itself is missing; nothing is instantiated in those cases.
				/// </summary>
				GameObject add_clef_F(int staff_i, Clef_Data clef_data, double x_placement, int pillar_height, float building_box_height)
				{
					if (clef_data == null)
						return null;
					if (clef_data.clef_prefab_name == null)
						return null;
					GameObject clef_prefab = get_music_note(clef_data.clef_prefab_name);
					if (clef_prefab == null)
					{
						Debug.Log("Failed to find clef prefab " + clef_data.clef_prefab_name);
						return null;
					}
					// Created at the origin; the world-space Translate at the end moves it into
					// place.
					var g = Instantiate(clef_prefab, Vector3.zero, Quaternion.identity);
					// staff_i must be a valid index into m_staff_top_gobj_list.
					g.transform.SetParent(m_staff_top_gobj_list[staff_i].transform);

					var clef_renderer = g.GetComponent<Renderer>();
					// Bounds are read right after instantiation, before localScale is set, so the
					// ratio fits the model's depth to building_box_height.
					float scale = building_box_height / clef_renderer.bounds.size.z;
					// The negative x component mirrors the model and narrows it to 60% of the
					// fitted scale; y is fitted so the model measures 5 units along its original
					// depth.
					Vector3 scale_vec = new Vector3(-scale*0.6f, 5f / clef_renderer.bounds.size.z, scale);
					g.transform.localScale = scale_vec;
					g.transform.rotation *= Quaternion.AngleAxis(-90, Vector3.right);
					var y_number_of_notes = (clef_data.clef_line - 1) * 2;
					float y_position, height_of_note;
					y_position = get_note_y(pillar_height, building_box_height, y_number_of_notes, out height_of_note);
					// Bounds are read again after scaling and rotation, so the offset uses the
					// placed model's extent; the extra 1.5 pushes it further toward negative z.
					var max = clef_renderer.bounds.max;
					g.transform.Translate((float)x_placement + max.x, y_position, -max.z - 1.5f, Space.World);

					return g;
				}

				/// <summary>
				/// Variant that takes the renderer from a child, tints it white, fits the model by
				/// height rather than depth and turns it half a turn about the vertical axis; it
				/// returns nothing, so the caller gets no handle on the object.
				/// </summary>
				void add_clef_F_2(int staff_i, Clef_Data clef_data, double x_placement, int pillar_height, float building_box_height)
				{
					if (clef_data == null)
						return;
					if (clef_data.clef_prefab_name == null)
						return;
					GameObject clef_prefab = get_music_note(clef_data.clef_prefab_name);
					if (clef_prefab == null)
					{
						Debug.Log("Failed to find clef prefab " + clef_data.clef_prefab_name);
						return;
					}
					var g = Instantiate(clef_prefab, Vector3.zero, Quaternion.identity);
					g.transform.SetParent(m_staff_top_gobj_list[staff_i].transform);

					var clef_renderer = g.GetComponentInChildren<Renderer>();
					// Reading material gives this renderer its own material instance, so the tint
					// does not reach other objects that share the prefab's material.
					clef_renderer.material.SetColor("_Color", Color.white);
					float scale = building_box_height / clef_renderer.bounds.size.y;
					Vector3 scale_vec = new Vector3(scale*0.6f, scale, scale);
					g.transform.localScale = scale_vec;
					g.transform.rotation *= Quaternion.AngleAxis(180, Vector3.up);
					var y_number_of_notes = (clef_data.clef_line - 1) * 2;
					y_number_of_notes -= 7;
					float y_position, height_of_note;
					y_position = get_note_y(pillar_height, building_box_height, y_number_of_notes, out height_of_note);
					var max = clef_renderer.bounds.max;
					g.transform.Translate((float)x_placement, y_position, -max.z, Space.World);
				}

				/// <summary>
				/// Places a G clef as add_clef_F does, but fitted to 1.5 times the box height with
				/// a tripled y scale; it returns null in the same missing-data cases.
				/// </summary>
				GameObject add_clef_G(int staff_i, Clef_Data clef_data, double x_placement, int pillar_height, float building_box_height)
				{
					if (clef_data == null)
						return null;
					if (clef_data.clef_prefab_name == null)
						return null;
					GameObject clef_prefab = get_music_note(clef_data.clef_prefab_name);
					if (clef_prefab == null)
					{
						Debug.Log("Failed to find clef prefab " + clef_data.clef_prefab_name);
						return null;
					}
					var g = Instantiate(clef_prefab, Vector3.zero, Quaternion.identity);
					g.transform.SetParent(m_staff_top_gobj_list[staff_i].transform);

					
					var clef_renderer = g.GetComponent<Renderer>();
					float scale = building_box_height * 1.5f / clef_renderer.bounds.size.z;
					Vector3 scale_vec = new Vector3(scale, scale * 3, scale);
					g.transform.localScale = scale_vec;
					g.transform.rotation *= Quaternion.AngleAxis(-90, Vector3.right);
					// The second rotation is applied after the first, in the object's local frame,
					// turning the model half a turn about its own forward axis.
					g.transform.rotation *= Quaternion.AngleAxis(180, Vector3.forward);
					var y_number_of_notes = clef_data.clef_line * 2-2;
					float y_position, height_of_note;
					y_position = get_note_y(pillar_height, building_box_height, y_number_of_notes, out height_of_note);
					// The clef is raised by 22% of the box height above its line position.
					y_position += building_box_height * 0.22f;
					var max = clef_renderer.bounds.max;
					g.transform.Translate((float)x_placement, y_position, -max.z, Space.World);

					return g;
				}

				/// <summary>
				/// Draws one note and updates the running x position, elapsed time and measure
				/// length through the ref parameters. Beams that begin here are registered before
				/// beam 1 is looked up, so a note that opens beam 1 already counts as inside it.
				/// Ended beams are removed only after draw_beams and the middle stems have used
				/// them. Any exception is logged and swallowed, which can leave the ref values
				/// partly updated.
				/// </summary>
				void process_note(int staff_i, int measure_number, HashSet<int> voices, ref double music_current_time_in_quarters, List<Note> measure_notes, int divisions, bool is_last_note_in_measure, int pillar_height, float building_box_height, int quarter_note_x_space, ref double x_placement, ref double measure_total_number_of_quarters, Dictionary<int, BeamData> beam_data_dic,
					List<Vector2> beam_middle_notes_xy, List<JNoteData> beam_middle_notes_data, int measure_notes_i, Note note, List<JNoteData> notes_data, Chord_Data chord_data)
				{
					try
					{
						// MusicXML durations count divisions per quarter: a Duration of 2 with
						// divisions of 4 is 0.5 quarters.
						var duration_in_quarters = note.Duration / (double)divisions;
						var max_duration_in_quarters = note.MaxDuration / (double)divisions;

						List<BeamData> our_beam_data_on_beam_number_1_list = add_beam_data_to_dic_on_begin_beam(staff_i, measure_notes, beam_data_dic, measure_notes_i, note, x_placement, divisions, building_box_height, pillar_height);

						bool note_doesnt_move_time = is_this_note_doesnt_move_time(measure_notes, is_last_note_in_measure, measure_notes_i);
						var our_beam_data_on_beam_number_1_got_a_value = beam_data_dic.TryGetValue(1, out BeamData our_beam_data_on_beam_number_1);
						bool is_our_note_in_the_middle_of_beam1 = our_beam_data_on_beam_number_1_got_a_value;

						var this_note_data = add_note_main(staff_i, measure_number, voices, ref music_current_time_in_quarters, duration_in_quarters, max_duration_in_quarters,
							pillar_height, building_box_height, x_placement, note, our_beam_data_on_beam_number_1, is_our_note_in_the_middle_of_beam1,
							beam_middle_notes_xy, beam_middle_notes_data, notes_data, quarter_note_x_space, chord_data, note_doesnt_move_time);

						// Newly opened beams are linked back to this note as their start only when
						// note data exists, which excludes rests and unrecognised step letters.
						if (our_beam_data_on_beam_number_1_list != null && this_note_data != null)
						{
							if (our_beam_data_on_beam_number_1_list != null)
							{
								foreach (BeamData beam_data in our_beam_data_on_beam_number_1_list)
								{
									beam_data.start_note_data = this_note_data;
								}
							}
						}

						var beams_ended = draw_beams(staff_i, this_note_data, measure_notes, beam_data_dic, measure_notes_i, note, pillar_height, building_box_height, x_placement, divisions);

						bool did_beam_number_1_end_in_this_note = false;
						if (beams_ended != null)
						{
							if (beams_ended.Contains(1))
							{
								did_beam_number_1_end_in_this_note = true;
							}
						}

						// When beam 1 closes here, stems are drawn for the notes collected inside
						// it, and the shared lists are cleared for the next beam group.
						if (our_beam_data_on_beam_number_1_got_a_value & did_beam_number_1_end_in_this_note)
						{
							draw_middle_beam_stems(staff_i, beam_middle_notes_xy, beam_middle_notes_data, our_beam_data_on_beam_number_1, building_box_height);
							beam_middle_notes_xy.Clear();
							beam_middle_notes_data.Clear();
						}

						remove_beams_that_ended(beam_data_dic, beams_ended);

						// The last note advances x by its own Duration. Other notes advance x by
						// MaxDuration but add Duration to the measure total. A note followed by a
						// chord tone on the same staff advances neither, so the chord's tones
						// share one x.
						if (is_last_note_in_measure)
						{
							x_placement += duration_in_quarters * quarter_note_x_space;
							measure_total_number_of_quarters += duration_in_quarters;
						}
						else
						{
							var next_note = measure_notes[measure_notes_i + 1];
							if (note_doesnt_move_time == false)
							{
								x_placement += max_duration_in_quarters * quarter_note_x_space;
								measure_total_number_of_quarters += duration_in_quarters;
							}
						}
					}
					catch (Exception ex)
					{
						Assets.Code.JLogger.Instance.JDebug_Error($"process_note() catch ex={ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
					}
				}

				/// <summary>
				/// True only when another note follows and it is a chord tone on the same staff; i
				/// + 1 is indexed whenever is_last_note_in_measure is false, so that flag must be
				/// accurate.
				/// </summary>
				static bool is_this_note_doesnt_move_time(List<Note> measure_notes, bool is_last_note_in_measure, int i)
				{
					bool is_this_note_doesnt_move_time = false;
					if (is_last_note_in_measure == false)
					{
						var note = measure_notes[i];
						var next_note = measure_notes[i + 1];
						if (next_note.IsChordTone)
						{
							if (note.ScoreStaff == next_note.ScoreStaff)
							{
								is_this_note_doesnt_move_time = true;
							}
						}
					}

					return is_this_note_doesnt_move_time;
				}

				/// <summary>
				/// Stricter than is_this_note_doesnt_move_time: when the next note's voice is 1 or
				/// more, it must also match this note's voice, while a voice of 0 or less skips
				/// that test.
				/// </summary>
				static bool does_this_note_NOT_move_time(Note note, Note next_note)
				{
					if (note.ScoreStaff != next_note.ScoreStaff)
						return false;

					if (next_note.Voice >= 1)
					{
						if (note.Voice != next_note.Voice)
							return false;
					}

					if (next_note.IsChordTone)
					{
						return true;
					}

					return false;
				}

				/// <summary>
				/// A null list means no beam ended; removing an entry frees its number for a later
				/// beam in the measure.
				/// </summary>
				static void remove_beams_that_ended(Dictionary<int, BeamData> beam_data_dic, List<int> beams_ended)
				{
					if (beams_ended == null)
						return;
					foreach (int i in beams_ended)
					{
						beam_data_dic.Remove(i);
					}
				}

				/// <summary>
				/// Adds a BeamData for each Begin-phase beam on the note and returns the ones
				/// added, or null when none was added. A number that is already open is logged and
				/// skipped, so the older beam keeps its entry.
				/// </summary>
				List<BeamData> add_beam_data_to_dic_on_begin_beam(int staff_i, List<Note> measure_notes, Dictionary<int, BeamData> beam_data_dic, int i, Note note, double x_placement, double divisions, float building_box_height, int pillar_height)
				{
					if (note.BeamList == null)
						return null;
					if (note.BeamList.Count == 0)
						return null;

					List<BeamData> beam_data_list = null;

					foreach (Beam beam_ in note.BeamList)
					{
						if (beam_.Phase != BeamPhase.Begin)
							continue;

						if (beam_data_dic.ContainsKey(beam_.BeamNumber))
						{
							Assets.Code.JLogger.Instance.JDebug_Error($"A beam started before the prev beam finished beam number={beam_.BeamNumber} note type={note.Type} note in measure={i}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
							continue;
						}

						// Built by looking ahead through the whole measure to the note where this
						// beam ends.
						var beam_data = get_beam_data(staff_i, beam_.BeamNumber, measure_notes, i, x_placement, divisions, building_box_height, pillar_height);

						// A null beam data (an unpitched start or a rest at the close) is not
						// stored, so the number stays free for the next beam in the measure.
						if (beam_data == null)
							continue;
						beam_data_dic.Add(beam_.BeamNumber, beam_data);

						// The list is created lazily, so callers get null rather than an empty
						// list.
						if(beam_data_list == null)
							beam_data_list = new List<BeamData>(2);
						beam_data_list.Add(beam_data);
					}

					return beam_data_list;
				}

				/// <summary>
				/// Draws each beam that ends at this note, plus backward and forward hooks, and
				/// returns the numbers of the beams that ended. It returns null when none ended or
				/// on any failure. Note data is required because the drawn objects are attached to
				/// it.
				/// </summary>
				[CanBeNull]
				List<int> draw_beams(int staff_i, JNoteData note_data, List<Note> measure_notes, Dictionary<int, BeamData> beam_data_dic, int measure_note_i, Note note, int pillar_height, float building_box_height, double x_placement, double divisions)
				{
					try
					{
						if (note.BeamList == null)
							return null;

						if (note.BeamList.Count == 0)
							return null;

						if (note_data == null)
						{
							Assets.Code.JLogger.Instance.JDebug_Error($"note.BeamList is not empty but note_data==null   note.IsRest={note.IsRest} note.IsVisible={note.IsVisible}  note.JJ_chord_index={note.JJ_chord_index}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
							return null;
						}

						List<int> beams_ended = null;

						//beams sorted
						note.BeamList.Sort((Beam x, Beam y) => { return x.BeamNumber.CompareTo(y.BeamNumber); });

						// After the in-place sort, which reorders note.BeamList itself, beams are
						// handled in ascending number. Beam 1 stays in the dictionary here, so
						// beams 2 and up that end on the same note still find it.
						foreach (var beam in note.BeamList)
						{
							if (beam.BeamNumber <= 0)
							{
								Assets.Code.JLogger.Instance.JDebug_Error($"beam.BeamNumber<=0  note_data.id={note_data.id}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
								continue;
							}

							if (beam.Phase == BeamPhase.End)
							{
								BeamData first_beam_data = null;
								// Beams above 1 are drawn relative to beam 1's data, so they are
								// logged and skipped when beam 1 is not open.
								if (beam.BeamNumber != 1)
								{
									var found_first_beam_data = beam_data_dic.TryGetValue(1, out first_beam_data);

									if (!found_first_beam_data || first_beam_data == null)
									{
										Assets.Code.JLogger.Instance.JDebug_Error($"we got to the end of beam.BeamNumber {beam.BeamNumber} but beam data for beam number 1 not found for note type={note.Type} note in measure={measure_note_i}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
										continue;
									}
								}

								if (beam_data_dic.TryGetValue(beam.BeamNumber, out BeamData beam_data))
								{
									if (beam_data != null)
									{
										// The actual x of the ending note replaces the end
										// estimate made in get_beam_data.
										beam_data.end_x_placement = x_placement;

										var beam_gobj = draw_beam(staff_i, beam.BeamNumber, beam_data, first_beam_data, pillar_height, building_box_height, false, false);

										if (beams_ended == null)
											beams_ended = new List<int>(8);
										beams_ended.Add(beam.BeamNumber);

										add_beam_gobj_to_jnotes(note_data, beam_data, beam_gobj);
									}
								}
							}

							else if (beam.Phase == BeamPhase.Backward_hook)
							{
								// A backward hook is a one-note beam piece that takes its start
								// and direction from beam 1 and ends at this note. It is drawn but
								// never stored in the dictionary or reported as ended, and nothing
								// is drawn for an unpitched note or when beam 1 is not open.
								if (note.Pitch != null)
								{
									var beam_data = new BeamData();
									beam_data.end_note_number = get_note_number(note.Pitch.Step, note.Pitch.Octave, note.Clef.Sign);
									beam_data.end_x_placement = x_placement;

									var found_beam_data_number_1 = beam_data_dic.TryGetValue(1, out BeamData beam_data_1);
									if (found_beam_data_number_1)
									{
										beam_data.start_note_number = beam_data_1.start_note_number;
										beam_data.start_x_placement = beam_data_1.start_x_placement;
										beam_data.is_beam_line_up = beam_data_1.is_beam_line_up;
										beam_data.num_of_notes_in_beam = 1;

										var beam_gobj = draw_beam(staff_i, beam.BeamNumber, beam_data, beam_data_1, pillar_height, building_box_height, true, false);
										if (beam_gobj != null && note_data != null)
										{
											if (note_data.beam_line_gobj_list == null)
												note_data.beam_line_gobj_list = new List<GameObject>(2);
											note_data.beam_line_gobj_list.Add(beam_gobj);
										}
									}
								}
							}
							else if (beam.Phase == BeamPhase.Forward_hook)
							{
								// Mirror of the backward hook: it starts at this note and takes
								// its end from beam 1, whose end values are still the estimates
								// from get_beam_data until beam 1's ending note is reached.
								if (note.Pitch != null)
								{
									var beam_data = new BeamData();
									beam_data.start_note_number = get_note_number(note.Pitch.Step, note.Pitch.Octave, note.Clef.Sign);
									beam_data.start_x_placement = x_placement;

									var found_beam_data_number_1 = beam_data_dic.TryGetValue(1, out BeamData beam_data_1);
									if (found_beam_data_number_1)
									{
										beam_data.end_note_number = beam_data_1.end_note_number;
										beam_data.end_x_placement = beam_data_1.end_x_placement;
										beam_data.is_beam_line_up = beam_data_1.is_beam_line_up;
										beam_data.num_of_notes_in_beam = 1;

										var beam_gobj = draw_beam(staff_i, beam.BeamNumber, beam_data, beam_data_1, pillar_height, building_box_height, false, true);
										if (beam_gobj != null && note_data != null)
										{
											if (note_data.beam_line_gobj_list == null)
												note_data.beam_line_gobj_list = new List<GameObject>(2);
											note_data.beam_line_gobj_list.Add(beam_gobj);
										}
									}
								}
							}
						}

						return beams_ended;
					}
					catch (Exception ex)
					{
						Assets.Code.JLogger.Instance.JDebug_Error($"draw_beams() catch={ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
						return null;
					}
				}

				/// <summary>
				/// Attaches the beam object to the note's list, creating the list on first use, and
				/// when the flag is set also to the beam's start note; a null object is ignored.
				/// </summary>
				static void add_beam_gobj_to_jnotes(JNoteData note_data, BeamData beam_data, GameObject beam_gobj, bool also_connect_beam_to_first_note = false)
				{
					if (beam_gobj == null)
						return;
					if (note_data != null)
					{
						if (note_data.beam_line_gobj_list == null)
							note_data.beam_line_gobj_list = new List<GameObject>(2);
						note_data.beam_line_gobj_list.Add(beam_gobj);
					}

					if (also_connect_beam_to_first_note == false)
						return;

					if (beam_data.start_note_data != null)
					{
						if (beam_data.start_note_data.beam_line_gobj_list == null)
							beam_data.start_note_data.beam_line_gobj_list = new List<GameObject>(2);
						beam_data.start_note_data.beam_line_gobj_list.Add(beam_gobj);
					}
				}

				/// <summary>
				/// Builds the geometry of a beam that starts at measure_notes[i_of_start_note]. It
				/// walks forward to the ending note while estimating the end x, then derives stem
				/// direction, start pitch, slope and end pitch. It returns null when the start or
				/// end note has no pitch, or when no end is found.
				/// </summary>
				[CanBeNull]
				BeamData get_beam_data(int staff_i, int beam_number, List<Note> measure_notes, int i_of_start_note, double start_x_placement, double divisions, float building_box_height, int pillar_height)
				{
					var note = measure_notes[i_of_start_note];

					if (note.Pitch == null)
						return null;

					var beam_data = new BeamData();
					beam_data.start_x_placement = start_x_placement;
					beam_data.end_x_placement = start_x_placement;

					bool is_beam_ended = false;

					var first_note = note;
					bool beam_ended_on_first_note = false;
					bool is_beam_end_note = false;
					var i_of_last_note_in_beam = i_of_start_note;

					beam_data.num_of_notes_in_beam = 1;

					// The first later note carrying this beam's End phase latches
					// beam_ended_on_first_note. The beam then ends on the last tone of that chord,
					// or on that note if it is not a chord. Reaching the measure's last note ends
					// the beam regardless.
					for (int i = i_of_start_note + 1; i < measure_notes.Count; i++)
					{
						try
						{
							// Counts every scanned note, chord tones included.
							beam_data.num_of_notes_in_beam++;

							var note_in_my_beam = measure_notes[i];

							if (does_note_has_a_specific_beam_phase(note_in_my_beam, beam_number, BeamPhase.End))
								beam_ended_on_first_note = true;

							if (beam_ended_on_first_note)
							{
								if (note_in_my_beam.JJ_notes_in_chord == 0 || note_in_my_beam.JJ_chord_index == (note_in_my_beam.JJ_notes_in_chord - 1))
								{
									is_beam_end_note = true;
								}
							}

							var is_last_note = i == measure_notes.Count - 1;
							if (is_last_note)
								is_beam_end_note = true;

							// x advances once per time position, at a lone note or a chord's first
							// tone, by 40 per quarter of the previous note's MaxDuration: a
							// previous note of 0.5 quarters adds 20.
							if ((note_in_my_beam.JJ_notes_in_chord == 0 || note_in_my_beam.JJ_chord_index == 0) || is_last_note)
							{
								var our_dur = (double)first_note.MaxDuration / divisions;
								beam_data.end_x_placement += 40 * our_dur;
							}

							// first_note now holds the note just scanned, so the next step
							// measures from it.
							first_note = note_in_my_beam;

							if (is_beam_end_note == false)
								continue;

							// A rest at the end makes the whole beam invalid.
							if (note_in_my_beam.Pitch == null)
							{
								return null;
							}

							is_beam_ended = true;
							i_of_last_note_in_beam = i;
						}
						catch (Exception ex)
						{
							Debug.Log($"get_beam_data() catch={ex}");
							continue;
						}
						// Reached only when the end note was found; a caught exception instead
						// continues the scan with the next note.
						break;
					}

					if (is_beam_ended == false)
						return null;

					// Direction and pitch range are taken over the pitched notes from the start
					// note to the end note inclusive.
					beam_data.is_beam_line_up = is_up_beam(i_of_start_note, i_of_last_note_in_beam, beam_number, measure_notes, start_x_placement, divisions, out var lowest_note_number, out var highest_note_number);
					beam_data.highest_note_number = highest_note_number;
					beam_data.lowest_note_number = lowest_note_number;
					get_beam_start_note_number(beam_data, lowest_note_number, highest_note_number);

					set_beam_inclination(beam_data, i_of_start_note, i_of_last_note_in_beam, beam_number, measure_notes, start_x_placement, divisions);

					// The end pitch is the anchor pitch shifted by the slope, so a flat beam keeps
					// one height.
					beam_data.end_note_number = beam_data.start_note_number + beam_data.beam_inclination;

					get_beam_start_and_end_position(staff_i, building_box_height, pillar_height, beam_data.start_x_placement, beam_data.end_x_placement, beam_data.is_beam_line_up, beam_data.start_note_number, beam_data.end_note_number, out var beam_start, out var beam_end, m_staff_i_contains_notes);

					beam_data.beam_start = beam_start;
					beam_data.beam_end = beam_end;

					return beam_data;
				}

				/// <summary>
				/// An up beam is anchored at the highest pitch in the group and a down beam at the
				/// lowest, so the anchor is the extreme note on the stem side.
				/// </summary>
				static void get_beam_start_note_number(BeamData beam_data, int lowest_note_number, int highest_note_number)
				{
					if (beam_data.is_beam_line_up)
					{
						beam_data.start_note_number = highest_note_number;
					}
					else
					{
						beam_data.start_note_number = lowest_note_number;
					}
				}

				/// <summary>
				/// Sets beam_inclination in steps, where positive rises from the first note. The
				/// beam is flat when every pitch equals the first, when pitches move both ways, or
				/// when a middle note passes the limit on the stem side. Otherwise the slope
				/// follows the interval from first to last. It needs the highest and lowest note
				/// numbers stored beforehand, and leaves the field unchanged when a guard fails.
				/// </summary>
				void set_beam_inclination(BeamData beam_data, int i_of_start_note, int i_of_last_note_in_beam, int beam_number, List<Note> measure_notes, double start_x_placement, double divisions)
				{
					if (i_of_last_note_in_beam <= i_of_start_note)
					{
						Assets.Code.JLogger.Instance.JDebug_Error("set_beam_type() i_of_last_note_in_beam<=i_of_start_note", null, Assets.Code.JLogger.WarningLevel.L3_Important);
						return;
					}
					var highest_note_number = beam_data.highest_note_number;
					var lowest_note_number = beam_data.lowest_note_number;
					if (highest_note_number < lowest_note_number)
					{
						Assets.Code.JLogger.Instance.JDebug_Error("set_beam_type() highest_note_number<lowest_note_number", null, Assets.Code.JLogger.WarningLevel.L3_Important);
						return;
					}

					var first_note = measure_notes[i_of_start_note];
					int first_note_number = get_note_number(first_note.Pitch.Step, first_note.Pitch.Octave, first_note.Clef.Sign);

					var last_note = measure_notes[i_of_last_note_in_beam];
					int last_note_number = get_note_number(last_note.Pitch.Step, last_note.Pitch.Octave, last_note.Clef.Sign);

					bool all_notes_same_as_first_note = true;
					bool all_notes_higher_than_first_note = true;
					bool all_notes_lower_than_first_note = true;

					var highest_middle_note_number = int.MinValue;
					var lowest_middle_note_number = int.MaxValue;


					// Each pitched note after the first, the last included, is compared with the
					// first, and only notes strictly between first and last feed the middle range.
					// With two notes the middle range keeps its int extremes, so neither limit
					// test below fires.
					for (int i = i_of_start_note + 1; i <= i_of_last_note_in_beam; i++)
					{
						var note = measure_notes[i];
						if (note.Pitch == null)
							continue;

						var note_number = get_note_number(note.Pitch.Step, note.Pitch.Octave, note.Clef.Sign);

						if (note_number > first_note_number)
							all_notes_lower_than_first_note = false;

						if (note_number != first_note_number)
							all_notes_same_as_first_note = false;

						if (note_number < first_note_number)
							all_notes_higher_than_first_note = false;

						if (i != i_of_last_note_in_beam)
						{
							if (note_number > highest_middle_note_number)
								highest_middle_note_number = note_number;
							if (note_number < lowest_middle_note_number)
								lowest_middle_note_number = note_number;
						}
					}

					if (all_notes_same_as_first_note)
					{
						beam_data.beam_inclination = 0;
						return;
					}

					// Both flags stay true only when every later note equals the first, a case
					// that already returned above; this branch logs and leaves the slope
					// unchanged.
					if (all_notes_higher_than_first_note && all_notes_lower_than_first_note)
					{
						Assets.Code.JLogger.Instance.JDebug_Error("set_beam_type() all_notes_higher_than_first_note && all_notes_lower_than_first_note. This Impossible. we have a bug !!!", null, Assets.Code.JLogger.WarningLevel.L3_Important);
						return;
					}

					if (all_notes_higher_than_first_note == false && all_notes_lower_than_first_note == false)
					{
						beam_data.beam_inclination = 0;
						return;
					}

					// An up beam stays flat when a middle note reaches 4 +
					// m_number_of_steps_above_top_staff or higher.
					if (highest_middle_note_number >= (4 + m_number_of_steps_above_top_staff))
					{
						if (beam_data.is_beam_line_up)
						{
							beam_data.beam_inclination = 0;
							return;
						}
					}

					//conversion to positive numbers
					var lower_on_left_building = (int)Math.Round(m_lower_building_pillar_height / m_staff_step);
					// A down beam stays flat when a middle note is at or below 6 minus the lower
					// pillar height measured in staff steps.
					if (lowest_middle_note_number <= 6 - lower_on_left_building)
					{
						if (beam_data.is_beam_line_up == false)
						{
							beam_data.beam_inclination = 0;
							return;
						}
					}


					// Example: first 2, last 7, no later note below 2: diff 5 gives slope 2, and
					// the same fall with no note above gives -2.
					var diff = last_note_number - first_note_number;

					if (all_notes_higher_than_first_note)
					{
						beam_data.beam_inclination = notes_diff_to_inclination(diff);
						return;
					}

					if (all_notes_lower_than_first_note)
					{
						beam_data.beam_inclination = -notes_diff_to_inclination(-diff);
						return;
					}

					beam_data.beam_inclination = 0;
					return;
				}

				/// <summary>
				/// Maps an interval in steps to a slope: 1 to 3 gives 1, 4 to 5 gives 2, 6 to 8
				/// gives 3, anything larger gives 4, and zero or less gives 0.
				/// </summary>
				static int notes_diff_to_inclination(int diff)
				{
					if (diff <= 0)
						return 0;
					if (diff <= 3)
						return 1;
					if (diff <= 5)
						return 2;
					if (diff <= 8)
						return 3;
					return 4;
				}

				/// <summary>
				/// Returns true, for stems up, when the lowest pitch lies further below step 4 than
				/// the highest lies above it, and a tie gives down. Example: lowest 1, highest 5
				/// gives 3 &gt; 1, so up. The out values carry the pitch range and stay at
				/// int.MaxValue and int.MinValue when the guard fails.
				/// </summary>
				bool is_up_beam(int i_of_start_note, int i_of_last_note_in_beam, int beam_number, List<Note> measure_notes, double start_x_placement, double divisions, out int lowest_note_number, out int highest_note_number)
				{
					lowest_note_number = int.MaxValue;
					highest_note_number = int.MinValue;

					if (i_of_last_note_in_beam <= i_of_start_note)
					{
						Assets.Code.JLogger.Instance.JDebug_Error("set_beam_type() i_of_last_note_in_beam<=i_of_start_note", null, Assets.Code.JLogger.WarningLevel.L3_Important);
						return false;
					}

					for (int i = i_of_start_note; i <= i_of_last_note_in_beam; i++)
					{
						var note = measure_notes[i];
						if (note.Pitch == null)
							continue;

						var note_number = get_note_number(note.Pitch.Step, note.Pitch.Octave, note.Clef.Sign);
						if (note_number < lowest_note_number)
							lowest_note_number = note_number;
						if (note_number > highest_note_number)
							highest_note_number = note_number;
					}

					var note_distance_from_top_note_in_beam = highest_note_number - 4;

					if (4 - lowest_note_number > note_distance_from_top_note_in_beam)
						return true;

					return false;
				}

				/// <summary>
				/// True when the note holds a beam with this number and phase; null notes, null
				/// lists and null entries all give false.
				/// </summary>
				bool does_note_has_a_specific_beam_phase(Note note, int beam_number, BeamPhase phase)
				{
					try
					{
						if (note == null)
							return false;

						if (note.BeamList == null)
							return false;

						foreach (var beam in note.BeamList)
						{
							try
							{
								if (beam == null)
									continue;

								if (beam.BeamNumber != beam_number)
									continue;

								if (beam.Phase == phase)
									return true;
							}
							catch (Exception ex)
							{
								Debug.Log($"does_note_has_a_specific_beam_phase() catch={ex}");
							}
						}
					}
					catch (Exception ex)
					{
						Debug.Log($"does_note_has_a_specific_beam_phase() catch={ex}");
					}

					return false;
				}

				/// <summary>
				/// Returns the new note data, or null for a rest or an unrecognised step letter. In
				/// the step-letter case nothing is drawn and time does not advance. The note data
				/// is stamped with the time from before the advance.
				/// </summary>
				JNoteData add_note_main(int staff_i, int measure_number, HashSet<int> voices, ref double music_current_time_in_quarters, double duration_in_quarters, double max_duration_in_quarters, int pillar_height, float building_box_height, double x_placement, Note note, BeamData beam_data, bool is_our_note_in_the_middle_of_beam1,
					List<Vector2> beam_middle_notes_xy, List<JNoteData> beam_middle_notes_data, List<JNoteData> notes_data, int quarter_note_x_space, Chord_Data chord_data, bool is_next_note_a_chord_on_the_same_time)
				{
					get_pitch_details(duration_in_quarters, note, voices, out var note_number, out var is_sharp, out var is_flat);

					if (note_number == int.MinValue)
						return null;

					JNoteData this_note_data = null;
					if (note.IsRest == false)
					{
						this_note_data = new JNoteData(music_current_time_in_quarters, duration_in_quarters, note, measure_number, note_number, note.Words, note.Dynamics);
						notes_data.Add(this_note_data);

						// Marks the staff as holding real notes; beam positioning reads this
						// array.
						m_staff_i_contains_notes[staff_i] = true;
					}

					// Every chord tone except the last is followed by a chord tone, so only the
					// last one advances time by MaxDuration.
					if (is_next_note_a_chord_on_the_same_time == false)
					{
						music_current_time_in_quarters += max_duration_in_quarters;
					}

					var note_name = note.Type;

					add_note(staff_i, this_note_data, note.Voice, voices, pillar_height, building_box_height, note_number, duration_in_quarters, x_placement, note.IsRest, is_sharp, is_flat, note_name, note.Accidental, beam_data, is_our_note_in_the_middle_of_beam1, beam_middle_notes_xy, beam_middle_notes_data, quarter_note_x_space, chord_data);

					return this_note_data;
				}

				/// <summary>
				/// True when there are at least two voices and a lower-numbered one exists: with
				/// voices {1, 2}, voice 2 gives true and voice 1 gives false.
				/// </summary>
				public static bool is_second_voice(int voice, HashSet<int> voices)
				{
					if (voices == null)
						return false;

					if (voices.Count < 2)
						return false;

					foreach (var other_voice in voices)
					{
						if (other_voice < voice)
						{
							return true;
						}
					}

					return false;
				}

				/// <summary>
				/// A rest without a pitch gets a fixed step by length: under 1 quarter gives 5,
				/// exactly 2 quarters gives 4, exactly 4 gives 6, and anything else gives 3. A
				/// pitch always overrides this when present, and only an Alter of exactly 1 or -1
				/// sets the sharp or flat flag.
				/// </summary>
				void get_pitch_details(double duration_in_quarters, Note note, HashSet<int> voices, out int note_number, out bool is_sharp, out bool is_flat)
				{
					var pitch = note.Pitch;

					note_number = 3;
					if (note.IsRest)
					{
						if (duration_in_quarters < 1)
						{
							note_number = 5;
						}
						else if (duration_in_quarters == 2)
						{
							note_number = 4;
						}
						else if (duration_in_quarters == 4)
						{
							note_number = 6;
						}
					}

					if (pitch != null)
					{
						note_number = get_note_number(pitch.Step, pitch.Octave, note.Clef.Sign);
					}

					is_sharp = false;
					is_flat = false;
					if (pitch != null && note.IsRest == false)
					{
						if (pitch.Alter == 1)
						{
							is_sharp = true;
						}

						if (pitch.Alter == -1)
						{
							is_flat = true;
						}
					}
				}

				/// <summary>
				/// A note number counts diatonic steps: 7 per octave from octave 4, plus 18 for an
				/// F clef and 6 for a G clef, so both staves share one vertical scale: the bottom
				/// line (E4 treble, G2 bass, 12 steps lower) is 0 and the top line 8.
				/// </summary>
				int get_note_number(char step, int octave, ClefSign clef_sign)
				{
					// An unknown step letter yields int.MinValue, which add_note_main skips. Each
					// octave above or below 4 adds or removes 7, and clef signs other than F and G
					// get no offset.
					if (m_char_to_note_number.TryGetValue(step, out int number) == false)
						return int.MinValue;

					number += (octave - 4) * 7;

					if (clef_sign == ClefSign.F)
					{
						number += 18;
					}
					else if (clef_sign == ClefSign.G)
					{
						number += 6;
					}

					return number;
				}
			}
