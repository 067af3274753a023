using TMPro;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class FontSwapper : MonoBehaviour
{
    [SerializeField]
    private TMP_FontAsset toSwapTo;
    void Update()
    {
        if (UnityEngine.Input.GetKeyDown(KeyCode.Z))
        {
            SwapEveryActiveFont(toSwapTo);
        }
    }

    public void SwapEveryActiveFont(TMP_FontAsset newFont)
    {
        var tmps = FindObjectsOfType<TextMeshProUGUI>();
        foreach (var tmp in tmps)
        {
            tmp.font = newFont;
        }
    }
}
#if UNITY_EDITOR
[CustomEditor(typeof(FontSwapper))]
public class FontSwapperEditor : Editor
{
    public override void OnInspectorGUI()
    {
        base.OnInspectorGUI();

        FontSwapper scriptObj = (FontSwapper)target;
        if (GUILayout.Button("Swap Every Font"))
        {

        }
    }
}
#endif
