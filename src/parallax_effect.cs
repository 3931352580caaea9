/*
 * Each physics step shifts every layer sideways by the gyroscope gravity x times its own
 * coefficient; layers_speed_koef needs one entry per layer.
 */
using UnityEngine;

public class parallax_effect : MonoBehaviour {
	public GameObject[] layers;
	public float[] layers_speed_koef;
	protected Gyroscope _gyro;

	private void Awake() {
		_gyro = Input.gyro;
		_gyro.enabled = true;
	}

	private void OnDestroy() {
		_gyro.enabled = false;
		_gyro = null;
	}

	private void FixedUpdate () {
		for (int i = 0; i < layers.Length; i++) {
			layers[i].transform.localPosition += new Vector3(_gyro.gravity.x * layers_speed_koef[i], 0, 0);
		}
	}
}
