using UnityEngine;

/// <summary>
/// The player's avatar image, turning about its vertical axis. PlayerCharacters hands it the
/// active character's sprite.
/// </summary>
public class RotateAvatar : MonoBehaviour
{
    public static RotateAvatar Instance;

    [SerializeField] float m_degrees_per_second = 90;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        transform.Rotate(0f, m_degrees_per_second * Time.deltaTime, 0f);
    }

    public void set_avatar_sprite(Sprite sprite)
    {
        JUtilities.set_GameObject_sprite(gameObject, sprite);
    }
}
