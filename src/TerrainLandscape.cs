/*
 * Editor-created asset holding terrain generation settings: a title, description and preview,
 * curves for the base and mountain noise, and toggles and strength and scale values shown as
 * sliders.
 */
using UnityEngine;


namespace MapGenerator
{
	[CreateAssetMenu(fileName = "Landscape", menuName = "Map Generator/New Landscape", order = 1)]
	public class TerrainLandscape : ScriptableObject 
	{
		[Header("Landscape")]
		public string title;
		public string description;
		public Sprite preview;

		[Header("Noise Map")]
		public AnimationCurve noiseCurve;
		public AnimationCurve mountainCurve;

		[Header("Scale")]
		public Vector3 scaleMultiplier = Vector3.one;
		/// <summary>
		/// Range only bounds the inspector slider, so values assigned from code are not clamped to
		/// these limits.
		/// </summary>
		[Range(0f, 1f)]
		public float noiseStrength = 1f;
		[Range(0f, 0.2f)]
		public float noiseScale = 0.005f;

		[Header("Mountains")]
		public bool mountains = true;
		[Range(0f, 5f)]
		public float mountainStrength = 2f;
		[Range(0f, 0.05f)]
		public float mountainScale = .01f; //random scale

		[Header("Details")]
		public bool detailNoise = true;
		[Range(0f, .5f)]
		public float noiseDetailStrength = 0.02f;
		[Range(0f, .2f)]
		public float noiseDetailScale = 0.1f;
	}
}
