using UnityEngine;

namespace CyberGrindRoulette
{
    /// <summary>
    /// The floating marker over the priority target: a red cube that spins and bobs.
    /// </summary>
    public class HoloMarkerAnimator : MonoBehaviour
    {
        private Transform visual;

        public void BuildVisuals()
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = "HoloMarkerVisual";
            // The marker must not block shots or the player.
            Object.Destroy(cube.GetComponent<Collider>());
            cube.transform.SetParent(transform, false);
            cube.GetComponent<Renderer>().material.color = new Color(1f, 0.15f, 0.15f, 1f);
            visual = cube.transform;
        }

        private void Update()
        {
            transform.Rotate(0f, 120f * Time.deltaTime, 0f);
            if (visual != null)
            {
                visual.localPosition = Vector3.up * (Mathf.Sin(Time.time * 3f) * 0.35f);
            }
        }
    }
}
