// Stand-in for Unity's TextMeshPro: a text on a game object.
namespace TMPro;

public class TextMeshPro : UnityEngine.Behaviour
{
    public string text = "";
}
