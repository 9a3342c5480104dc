/*
 * Shows a smoothed frame time and frame rate as a cyan label at the top-left of the screen,
 * redrawn on every GUI pass.
 */
using UnityEngine;

public class Fps_Show : MonoBehaviour
{
  float deltaTime = 0.0f;

   void Update()
   {
       // Moves the average 10% toward each new delta, e.g. 0.020 and 0.030 give 0.021.
       deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
   }

   void OnGUI()
   {
     int w = Screen.width, h = Screen.height;

     GUIStyle style = new GUIStyle();

     Rect rect = new Rect(0, 0, w, h * 2 / 100);
     style.alignment = TextAnchor.UpperLeft;
     style.fontSize = h * 5 / 100;
     style.normal.textColor = Color.cyan;
     float msec = deltaTime * 1000.0f;
     float fps = 1.0f / deltaTime;
     string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
     GUI.Label(rect, text, style);
 }
}
