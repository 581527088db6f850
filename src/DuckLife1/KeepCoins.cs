/*
 * Shows the coins collected in the current flight, but hides its renderer whenever no challenge is
 * active.
 */
using UnityEngine;

namespace DuckLife1 {
    public class KeepCoins : MonoBehaviour {
		public DuckControl duckcode;
		private TextMesh tm;
		private void Start() {
			tm = GetComponent<TextMesh>();
		}
		private void Update() {
			tm.text = duckcode.coins + "";
			if(G.currentchallenge == 0) {
				GetComponent<Renderer>().enabled = false;
			}
		}
	}
}
