/*
 * Makes a container glow green for a few seconds after Trigger is called on it. Trigger adds the
 * component on first use. Awake then records each mesh material's emission colour and emission
 * keyword, and creates a point light as a child object that starts switched off. StartHighlight
 * restarts a single coroutine that turns the light and emission on and fades them with a small
 * pulse over the configured duration. It then calls ResetHighlight, which writes the recorded
 * values back; OnDestroy does the same before destroying the material instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuickStack {
	public class ContainerHighlight : MonoBehaviour {
		private readonly List<RendererMaterialInfo> renderersInfo = new List<RendererMaterialInfo>();
		private Light pointLight;
		private Coroutine activeCoroutine;
		private static readonly int EmissionColorProperty = Shader.PropertyToID("_EmissionColor");

		public static void Trigger(Container container, int itemCount) {
			// Destroyed containers compare equal to null in Unity, so a highlight for a container
			// that is already gone does nothing.
			if (container == null || container.gameObject == null)
				return;

			ContainerHighlight component = container.GetComponent<ContainerHighlight>();
			if (component == null)
				component = container.gameObject.AddComponent<ContainerHighlight>();

			component.StartHighlight(itemCount); }

		private void Awake() {
			InitRenderers();
			InitLight(); }

		private void InitRenderers() {
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			foreach (Renderer renderer in renderers) {
				// Only mesh and skinned mesh renderers are recorded; other renderer kinds are
				// never tinted.
				if (!(renderer is MeshRenderer || renderer is SkinnedMeshRenderer)) continue;

				// Reading materials gives this renderer its own material instances, so tinting
				// them leaves other objects that share the same material asset unchanged.
				Material[] materials = renderer.materials;
				if (materials.Length == 0) continue;

				Color[] originalEmissionColors = new Color[materials.Length];
				bool[] hadEmissionKeyword = new bool[materials.Length];

				for (int i = 0; i < materials.Length; i++) {
					Material material = materials[i];
					if (material.HasProperty(EmissionColorProperty)) {
						originalEmissionColors[i] = material.GetColor(EmissionColorProperty);
						hadEmissionKeyword[i] = material.IsKeywordEnabled("_EMISSION"); }
					else {
						// Slots without an emission colour still get an entry so both arrays stay
						// indexed like the materials; later loops skip them through HasProperty.
						originalEmissionColors[i] = Color.black;
						hadEmissionKeyword[i] = false; } }

				renderersInfo.Add(new RendererMaterialInfo { renderer = renderer, originalMaterials = materials, originalEmissionColors = originalEmissionColors, hadEmissionKeyword = hadEmissionKeyword }); } }

		private void InitLight() {
			GameObject lightObj = new GameObject("QuickStack_Light");
			lightObj.transform.SetParent(transform, false);
			lightObj.transform.localPosition = Vector3.up * 0.8f;

			pointLight = lightObj.AddComponent<Light>();
			pointLight.type = LightType.Point;
			pointLight.color = new Color(0.2f, 1.0f, 0.35f);
			pointLight.range = 4f;
			pointLight.intensity = 0f;
			pointLight.enabled = false; }

		public void StartHighlight(int itemCount) {
			// A second trigger during a glow restarts it, and the values recorded in Awake stay
			// the restore target, so the highlight colour is never taken for the original.
			if (activeCoroutine != null)
				StopCoroutine(activeCoroutine);

			if (DamageText.instance != null && QuickStackPlugin.ShowFloatingText.Value == QuickStackPlugin.Toggle.On) {
				Vector3 textPos = transform.position + Vector3.up * 1.3f;
				DamageText.instance.ShowText(DamageText.TextType.Heal, textPos, $"+{itemCount}", false);}

			activeCoroutine = StartCoroutine(HighlightRoutine()); }

		private IEnumerator HighlightRoutine() {
			float duration = QuickStackPlugin.HighlightDuration.Value;
			// Zero, negative or very small configured durations fall back to 2.5 seconds.
			if (duration <= 0.1f) duration = 2.5f;

			if (pointLight != null) {
				pointLight.enabled = true;
				pointLight.intensity = 2.5f; }

			Color highlightColor = new Color(0.1f, 0.9f, 0.25f);
			foreach (var info in renderersInfo) {
				if (info.renderer == null) continue;

				for (int i = 0; i < info.originalMaterials.Length; i++) {
					Material material = info.originalMaterials[i];
					if (material != null && material.HasProperty(EmissionColorProperty)) {
						material.EnableKeyword("_EMISSION");
						// The first loop pass runs before the first yield, so this 1.8x tint is
						// overwritten in the same frame by the faded 1.5x blend.
						material.SetColor(EmissionColorProperty, highlightColor * 1.8f); } } }

			float timer = 0f;
			while (timer < duration) {
				timer += Time.deltaTime;
				float t = Mathf.Clamp01(timer / duration);
				float pulse = Mathf.Sin(timer * Mathf.PI * 1.5f) * 0.18f;
				// The factor falls from 1 towards 0 as t rises, with a sine wobble of up to 0.18
				// either way; with duration 2.5 and timer 1.0, t is 0.4 and pulse is
				// sin(1.5π)·0.18 = -0.18, so the factor is 0.42.
				float lerpFactor = Mathf.Clamp01(1f - t + pulse);

				if (pointLight != null) {
					pointLight.intensity = 2.5f * lerpFactor; }

				foreach (var info in renderersInfo) {
					if (info.renderer == null) continue;

					for (int i = 0; i < info.originalMaterials.Length; i++) {
						Material material = info.originalMaterials[i];
						if (material != null && material.HasProperty(EmissionColorProperty)) {
							// At factor 1 the emission is the full tint, and at 0 it is the colour
							// recorded in Awake.
							var col = Color.Lerp(info.originalEmissionColors[i], highlightColor * 1.5f, lerpFactor);
							material.SetColor(EmissionColorProperty, col); } } }

				yield return null; }

			ResetHighlight();
			activeCoroutine = null; }

		private void ResetHighlight() {
			if (pointLight != null) {
				pointLight.intensity = 0f;
				pointLight.enabled = false; }

			foreach (var info in renderersInfo) {
				if (info.renderer == null) continue;

				for (int i = 0; i < info.originalMaterials.Length; i++) {
					Material material = info.originalMaterials[i];
					if (material != null && material.HasProperty(EmissionColorProperty)) {
						material.SetColor(EmissionColorProperty, info.originalEmissionColors[i]);
						// The emission keyword is switched off again only on materials that did
						// not have it before, so materials that already glowed keep glowing.
						if (!info.hadEmissionKeyword[i]) material.DisableKeyword("_EMISSION"); } } } }

		/// <summary>
		/// The material instances made at Awake belong to this component, so they are destroyed
		/// with it.
		/// </summary>
		private void OnDestroy() {
			ResetHighlight();
			foreach (var info in renderersInfo)
				foreach (Material material in info.originalMaterials)
					Destroy(material); }

		/// <summary>
		/// Recorded state for one renderer; the three arrays are parallel, with one entry per
		/// material slot.
		/// </summary>
		private class RendererMaterialInfo {
			public Renderer renderer;
			public Material[] originalMaterials;
			public Color[] originalEmissionColors;
			public bool[] hadEmissionKeyword; } } }
