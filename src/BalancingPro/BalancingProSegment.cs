/*
 * Sets up a track segment on Start. Its letter, if any, is kept with a 3-in-5 chance and otherwise
 * destroyed. Chest segments roll a prize from the chest's drop table and open the chest when the
 * player enters its trigger. OnSegmentDestroy hands the letter back to the game.
 */
using UnityEngine;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProSegment : MonoBehaviour
    {
        public bool chestSegment;
        public PrizeChest chest;
        public GameObject chestTrigger;
        public BalancingProLetter letter;

        public int length; // in units

        private void Start()
        {
            if (letter)
            {
                // The integer Range gives 0–4, and 0, 1 and 2 pass, so 60%.
                if (Random.Range(0, 5) <= 2)
                    letter.Initialise();
                else
                    Destroy(letter.gameObject);
            }

            if (chestSegment)
            {
                chest.SetUIValues(TrainingGame.GetInstance<BalancingProTrainingGame>().prizeChestUI);
                chest.Init(chest.ProDropTable().Roll());

                chestTrigger.OnTriggerEnter(other => {
                    if(other.gameObject.CompareTag("Player"))
                        chest.Open(2);
                });
            }
        }

        public void OnSegmentDestroy()
        {
            if(letter)
                BalancingProTrainingGame.childInstance.DespawnLetter(letter.letter);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            // Marks the three lane centres at z 1, 3 and 5 over 200 units, dropping from y 0.5 to
            // 0.2.
            Gizmos.DrawLine(new Vector3(0, 0.5f, 1), new Vector3(200, 0.2f, 1));
            Gizmos.DrawLine(new Vector3(0, 0.5f, 3), new Vector3(200, 0.2f, 3));
            Gizmos.DrawLine(new Vector3(0, 0.5f, 5), new Vector3(200, 0.2f, 5));
        }
    }
}
