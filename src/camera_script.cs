/*
 * A MonoBehaviour that moves the camera along x when other code asks it to, and lets keyboard and
 * mouse fly it freely each frame while free fly mode is on. After every move, the static
 * m_camera_x_position is set to the transform's x so other code can read it without holding a
 * reference. Start saves the starting position, which move_camera_to_start_position restores.
 * Update polls is_free_flight_mode every frame: End turns the mode on and shows a help box, Home
 * turns it off and shows a message, and with neither key pressed the mode stays as it was.
 */
using UnityEngine;
using System;
using UnityEngine.InputSystem;

public class camera_script : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares it, and it holds the x of whichever camera_script moved
    /// last.
    /// </summary>
    static public float m_camera_x_position;
    private Vector3 m_save_start_position;
    /// <summary>
    /// Static flag that End sets and Home clears, and that otherwise keeps its value between
    /// frames.
    /// </summary>
    static public bool m_is_camera_free_fly;

    void Start ()
    {
        m_save_start_position = transform.position; // save initial Vector3
        m_camera_x_position = transform.position.x;
    }

    // Update is called once per frame
    void Update()
    {
        if(is_free_flight_mode())
        {
            camera_free_fly();
        }
        else
        {
            // When free fly is off, only the public movers below change the camera.
            return;
        }

    }

    public void set_camera_position_x(float x)
    {
        Vector3 pos = transform.position;
        // update position
        transform.position = new Vector3(x,pos.y,pos.z);
        m_camera_x_position = transform.position.x;
    }

    public void update_camera_start_position(float y, float z)
    {
        // The saved x is kept, so a later reset returns to the original x at the new height and
        // depth. For example, a start of (3, 10, -50) updated with (5, -40) gives (3, 5, -40).
        m_save_start_position = new Vector3(m_save_start_position.x, y, z);
    }

    public void move_camera_forward_x(float x)
    {
        // Space.World moves along the world x axis whatever way the camera faces.
        transform.Translate(new Vector3(x, 0, 0), Space.World);
        m_camera_x_position = transform.position.x;
    }

    public void move_camera_to_start_position()
    {
        transform.position = m_save_start_position;
        m_camera_x_position = transform.position.x;
    }

    static private bool is_free_flight_mode()
    {
        // End takes priority when both keys are held, because Home is only checked in the else
        // branch. The help box is shown on each frame that End is held.
        if(Keyboard.current.endKey.isPressed)
        {
            m_is_camera_free_fly = true;
            show_entering_free_fly_mode_messagebox();
            return true;
        }
        else if(Keyboard.current.homeKey.isPressed)
        {
            string title,message;
            // The title is chosen before the flag is cleared, so the message reflects whether the
            // mode was on.
            if(m_is_camera_free_fly)
            {
                title = "Free Fly Mode Deactivated";
                message = "Returning to normal camera view\r\n" +
                          "To reactivate Free Fly Mode press the End Key";
            }
            else
            {
                title = "Free Fly Mode Disabled";
                message = "To activate Free Fly Mode press the End Key";
            }
            m_is_camera_free_fly = false;
            MessageBox.Show(
                title,
                message
            );

            // Returning false stops any free-fly movement on the same frame that Home is pressed.
            return false;
        }

        // With neither key pressed, the previous mode carries over.
        return m_is_camera_free_fly;
    }

    static private void show_entering_free_fly_mode_messagebox()
    {
        string title = "Free Fly Controls";
        string message = "Free Fly Mode Enabled!\n\n" +
                         "• Move/Rotate: WASD or Arrow Keys\n" +
                         "• Slide: Z/X (Left/Right) and T/F (Forward/Back)\n" +
                         "• Vertical: Mouse Wheel\n\n" +
                         "• Fast Slide: N/M (Left/Right) and P/L (Forward/Back)\n\n" +
                         "Press 'Home' to exit.";
        
        MessageBox.Show(title,message);
    }


    private void camera_free_fly()
    {
        try
        {
            // exit if not all devices are detected
            if(Keyboard.current == null || Mouse.current == null)
            {
                return;
            }

            float rotX = 0f;
            if (Keyboard.current.leftArrowKey.isPressed || Keyboard.current.aKey.isPressed)
            {
                rotX = -1f;
            }
            else if (Keyboard.current.rightArrowKey.isPressed || Keyboard.current.dKey.isPressed)
            {
                rotX = 1f;
            }

            if (rotX != 0f)
            {
                float rotationSpeed = 30f; // degrees per second
                float rotationAmount = rotX * rotationSpeed * Time.deltaTime;
                // Multiplying on the right turns the camera about its own up axis. At 60 fps one
                // frame turns it 30/60 = 0.5 degrees.
                transform.rotation *= Quaternion.AngleAxis(rotationAmount, Vector3.up);
            }

            // --- Forward / Backward Movement with W/S or Up/Down arrows ---
            float moveZ = 0f;
            if (Keyboard.current.downArrowKey.isPressed || Keyboard.current.sKey.isPressed)
            {
                moveZ = -1f;
            }
            else if (Keyboard.current.upArrowKey.isPressed || Keyboard.current.wKey.isPressed)
            {
                moveZ = 1f;
            }

            if (moveZ != 0f)
            {
                float moveSpeed = 5f; // units per second
                Vector3 forward = transform.forward;
                // Removing y keeps W/S movement level. The vector is not renormalized, so when the
                // camera is pitched it moves less than 5 units per second horizontally.
                forward.y = 0f; // ignore pitch
                transform.position += forward * moveZ * moveSpeed * Time.deltaTime;
            }

            // --- Vertical Movement with Mouse Wheel ---
            float scroll = Mouse.current.scroll.ReadValue().y;
            if (scroll != 0f)
            {
                // Sign ignores the size of the scroll delta. The value is negated, so scrolling up
                // lowers the camera. At 60 fps each frame moves it about 10/60 ≈ 0.17 units.
                float scrollNotches = Mathf.Sign(scroll); // Normalize to -1 or 1
                float wheelSpeed = 10f; // Units per second when scrolling
                transform.position += new Vector3(0f, -scrollNotches, 0f) * wheelSpeed * Time.deltaTime;
            }

            // --- X/Z and T/F Translation Support ---
            // Z/X: Move left/right (strafe)
            // T/F: Move forward/backward (fly)
            float translateSpeed = 20f; // units per second
            
            // Right (X)
            if(Keyboard.current.xKey.isPressed)
            {
                // These moves use world axes, not the camera's facing. Holding X and Z together
                // cancels them out.
                transform.Translate(new Vector3(translateSpeed * Time.deltaTime, 0, 0), Space.World);
            }
            // Left (Z)
            if(Keyboard.current.zKey.isPressed)
            {
                transform.Translate(new Vector3(-translateSpeed * Time.deltaTime, 0, 0), Space.World);
            }
            // Forward (T)
            if(Keyboard.current.tKey.isPressed)
            {
                transform.Translate(new Vector3(0, 0, translateSpeed * Time.deltaTime), Space.World);
            }
            // Backward (F)
            if(Keyboard.current.fKey.isPressed)
            {
                transform.Translate(new Vector3(0, 0, -translateSpeed * Time.deltaTime), Space.World);
            }

            // --- X/Z and T/F Fast Movement Support (at 10x) ---
            // Activates when M/N or P/L keys are pressed, moves 10 times faster
            float fastTranslateSpeed = translateSpeed * 10f; // 10x faster
            
            // Right Fast (M)
            if(Keyboard.current.mKey.isPressed)
            {
                transform.Translate(new Vector3(fastTranslateSpeed * Time.deltaTime, 0, 0), Space.World);
            }
            // Left Fast (N)
            if(Keyboard.current.nKey.isPressed)
            {
                transform.Translate(new Vector3(-fastTranslateSpeed * Time.deltaTime, 0, 0), Space.World);
            }
            // Forward Fast (P)
            if(Keyboard.current.pKey.isPressed)
            {
                transform.Translate(new Vector3(0, 0, fastTranslateSpeed * Time.deltaTime), Space.World);
            }
            // Backward Fast (L)
            if(Keyboard.current.lKey.isPressed)
            {
                transform.Translate(new Vector3(0, 0, -fastTranslateSpeed * Time.deltaTime), Space.World);
            }
            
            // Escape to standard view
            if(Keyboard.current.escapeKey.isPressed)
            {
                // Only the position resets; the rotation from A/D is kept.
                transform.position = new Vector3(0,10,-50);
            }
        }
        catch(Exception ex)
        {
            // The exception is logged and not rethrown, so Update keeps running on later frames.
            Debug.LogException(ex);
        }
        finally
        {
            // Runs even after the early return when no device is found, so the shared x always
            // matches the transform.
            m_camera_x_position = transform.position.x;
        }
    }
}
