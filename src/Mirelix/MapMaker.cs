// The map package's MapMaker and Biome (stubs/Packages/MapPackage.cs), closed over the game's own LevelButton.
namespace Mirelix
{
    public class Biome : Biome<LevelButton> { }
    public class MapMaker : MapMaker<Biome> { }
}
