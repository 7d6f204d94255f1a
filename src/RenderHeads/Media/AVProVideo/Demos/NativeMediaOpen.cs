/*
 * Draws an immediate-mode overlay each GUI pass, with an "Open Video File" button and, when a
 * MediaPlayer is assigned, a label showing its video path.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo.Demos 
{
    public class NativeMediaOpen : MonoBehaviour
    {
        public MediaPlayer player;

        void Start()
        {
            
        }
        void OnGUI() 
        {
            if (GUILayout.Button("Open Video File") ) 
            {
            }

            // With no player assigned, only the button is drawn.
            if (player != null)
            {
                GUILayout.Label("Currently Playing: " + player.m_VideoPath);
            }
        }

        void Update()
        {
             
        }
    }
} 
