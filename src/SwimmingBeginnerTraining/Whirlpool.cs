/*
 * A whirlpool that shrinks whatever reaches its centre. A bouncy object is shrunk once, with four
 * coins at staggered delays if it is golden or a Piranha; the player duck is shrunk through
 * DuckControl.Shrink.
 */
using UnityEngine;
using Mivoza;

namespace SwimmingBeginnerTraining {
public class Whirlpool : SuctionObject {
	protected override void HitCenter(Collider other) {
		if (other.TryGetComponent(out BouncyObject boingBoing)) {
			if (boingBoing.shrunk) {
				return;
			}
			boingBoing.Shrink();
			if (boingBoing.isGolden || boingBoing is Piranha) {
				Debug.LogError("Piranha " + boingBoing.name + " " + boingBoing.transform.position);
				Debug.Log("Piranha Position " + (transform.position.z - DuckControl.instance.rigidbody.transform.position.z).Abs());

				SpawnCoin(0.2f);
				SpawnCoin(0.4f);
				SpawnCoin(0.6f);
				SpawnCoin(0.8f);
			}
		} else if (other.gameObject.CompareTag("Player")) {
			if (DuckControl.instance.shrunk) {
				return;
			}
			DuckControl.instance.Shrink();
		}
	}

	public void SpawnCoin(float delay) {
		// No coins spawn while the whirlpool is more than 20 units from the duck along z.
		if (!gameObject || (transform.position.z - DuckControl.instance.rigidbody.transform.position.z).Abs() > 20) {
			return;
		}
		Co.Wait(delay).Then(() => {
			if ((transform.position.z - DuckControl.instance.rigidbody.transform.position.z).Abs() < 0) {
				SaveData.AddCoins(1);
			}
			var coin = ResourcesCache.Instantiate("Coin");
			coin.transform.position = transform.position;
			// Parenting keeps the coin with the whirlpool as it rises 5 units over 0.5 seconds
			// before it is collected.
			coin.transform.parent = gameObject.transform;
			Co.Animate(0.5f, (f) => {
				coin.transform.localPosition = f.Lerp(default(Vector3), new Vector3(0, 5));
			}, Co.Ease.InOut).Then(() => {
				coin.GetComponent<Coin>().CollectCoin();
			});
		});
	}
}
}
