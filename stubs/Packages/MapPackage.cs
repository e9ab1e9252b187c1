// Stand-in for the map package (namespace Mirelix): map maker, biomes, scene loader and sound master.
// MapMaker and Biome hold the game's own types (Biome, LevelButton), which live in the game, so they are
// generic here and the game closes them: `class MapMaker : MapMaker<Biome> { }`, `class Biome : Biome<LevelButton> { }`.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirelix
{
    public class MapMaker<TBiome> : MonoBehaviour
    {
        public enum MapType { Horizontal, Vertical }
        public MapType mapType;
        public List<TBiome> biomes = new List<TBiome>();
    }

    public class Biome<TLevelButton> : MonoBehaviour
    {
        public List<TLevelButton> levelButtons = new List<TLevelButton>();
    }

    public class SceneLoader : MonoBehaviour
    {
        public static SceneLoader Instance { get; private set; }
        void Awake() { Instance = this; }
        public void LoadScene(int index) => SceneManager.LoadScene(index);
    }

    public class SoundMaster : MonoBehaviour
    {
        public static SoundMaster Instance { get; private set; }
        void Awake() { Instance = this; }
    }
}
