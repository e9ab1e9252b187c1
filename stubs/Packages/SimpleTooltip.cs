// Stand-in for the SimpleTooltip package: a tooltip's text and style, held; nothing is drawn.
using UnityEngine;

public class SimpleTooltip : MonoBehaviour
{
    public string infoLeft;
    public SimpleTooltipStyle simpleTooltipStyle;
}

public class SimpleTooltipStyle : ScriptableObject { }
