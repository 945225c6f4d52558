// Stand-in for Unity's UI image: it holds the sprite and colour it would show.
namespace UnityEngine.UI;

public class Image : Behaviour
{
    public Sprite sprite;
    public Color color = Color.white;
    public bool preserveAspect;
}
