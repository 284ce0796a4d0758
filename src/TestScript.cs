/*
 * When the scene starts, hooks the descendant button btn_3dmovie so that each click shows alert
 * "D006" and logs every value the alert emits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UniRx;



public class TestScript : MonoBehaviour {
	void Start () {
		Util.FindDescendants(this.gameObject, "btn_3dmovie").GetComponent<Button>().onClick.AddListener( () => {
			AlertUtil.ShowAlert(this.gameObject, "D006", null)
			.Subscribe(r => {
				Util.Log($"{r}");
			},
			() => {
			});
		});
	}
}
