/*
 * Billboards a text mesh toward the player camera and scales its font with distance so it keeps a
 * steady size on screen. setText skips strings identical to the last one.
 */
using UnityEngine;

public class PlayerText : MonoBehaviour
{
    public TextMesh textMesh;

    private int originalFontSize;
    private string lastText;

    void Start()
    {
        originalFontSize = textMesh.fontSize;
    }

    void Update()
    {
        var c = PiperMain.p.game.playerObject.characterCamera;

        transform.rotation = Quaternion.LookRotation(transform.position - c.transform.position);

        float distance = Vector3.Distance(c.transform.position, transform.position);

        // Computes the visible height at that distance from the vertical field of view; 60 degrees
        // at 10 units gives about 11.5.
        float cameraHeightAtDistance = 2f * distance * Mathf.Tan(c.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float textScale = 10f / Screen.height * cameraHeightAtDistance * 10;
        textMesh.fontSize = Mathf.RoundToInt(originalFontSize * textScale);
    }

    public void setText(string text)
    {
        if (text == lastText) return;
        textMesh.text = text;
        lastText = text;
    }
}
