/*
 * Holds a level's MusicXML text and its title as two public fields.
 */
namespace Assets.Code
{
    public class Level
    {
        public string musicXML ;
        public string title;
    }

}
