/*
 * Builds the race results screen. It picks a background by race tier, reads the four finishing
 * slots from Globals.results to move the racer sprites onto rows and hide their disqualified
 * markers, and shows a message for the player's place. A first place on an uncompleted race marks
 * it completed and pays 100 coins for the hat races 4, 8 and 12, or 50 for a colour. Text is
 * English or French by the global language.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class ResultsCode : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {
            // Races 1–4 use the beginner background, 5–8 the amateur one and 9 and up the expert
            // one.
            foreach (SpriteRenderer sr in bgs)
            {
                if (Globals.currentrace <= 4)
                {
                    sr.sprite = beginnerbg;
                }
                else
                if (Globals.currentrace > 8)
                {
                    sr.sprite = expertbg;
                }
                else
                {
                    sr.sprite = amateurbg;
                }
            }
            // The default of 0 is kept if no slot holds the player, so no placing is shown.
            playerposition = 0;
            // All messages are built up front with the current race's prize name; GetPrize gives
            // an empty name for races outside 1–12.
            string firstsuccess = MultiTranslate("You came first!\n\nYou win 100 coins\nand have unlocked\n"
                + "the " + GetPrize(Globals.currentrace) + "\n(you can purchase\nthis in the shop for\n100" +
                " coins)",
                "Vous êtes arrivé en\npremier!\n\nVous gagnez 100\npièces et vous avez\naccès à l" +
                "an" + GetPrize(Globals.currentrace) + " (vous\npouvez l’acheter au\nmagasin pour 100\npièces)");
            string firstsuccessnewhat = MultiTranslate("You came first!\n\nYou win 50 coins\nand have unlocked\n" +
                "the colour '" + GetPrize(Globals.currentrace) + "' (you can\npurchase this in the\nshop for 50" +
                " coins)", "Vous êtes arrivé en\npremier!\n\nVous gagnez 50\npièces et vous avez\naccès à la" +
                " couleurn" + GetPrize(Globals.currentrace) + " (vous\npouvez l’acheter au\nmagasin pour 50\npièces)");
            string firstfailure = MultiTranslate("You came first!\n\nYou have already\nwon the prizes for\n" +
                "this race", "Vous êtes arrivé en\npremier!\n\nVous avez déjà reçu le\nprix pour cette course");
            string secondplayer = MultiTranslate("You came second!\n\nSo close yet so far.\nTrain up your duck" +
                "\nthen come back\nand try again", "Vous êtes arrivé en\ndeuxième!\n\nVous étiez à deux\ndoigts. " +
                "Entraînez\nvotre canard et\nvenez essayer\nencore");
            string thirdplayer = MultiTranslate("You came third!\n\nAt least you weren't\nlast. Train up your\n" +
                "duck then come\nback and try again", "Vous êtes arrivé en\ntroisième!\n\nC’est mieux qu’être\nen dernière." +
                "\nEntraînez votre\ncanard et venez\nessayer encore");
            string fourthplayer = MultiTranslate("You came last!\n\nOh no! Train up\nyour duck then\ncome back and try\nagain",
                "Vous êtes arrivé en\ndernière!\n\nMince! Entraînez\nvotre canard et\nvenez essayer\nencore");

            // Rows run top to bottom from first to last place, 1.54–1.55 units apart. A slot whose
            // code is none of 1–4 moves nobody and keeps its disqualified marker shown.
            SetUpPosition(0, 1.52f);
            SetUpPosition(1, -0.02f);
            SetUpPosition(2, -1.57f);
            SetUpPosition(3, -3.12f);
            if (playerposition == 1)
            {
                // Prizes are paid only on the first win of a race; later wins just show the
                // already-won message.
                if (Globals.completed[Globals.currentrace]==false)
                {
                    Globals.completed[Globals.currentrace]  = true;
                    // Hat races pay 100 and use the hat message, while others pay 50 with the
                    // colour message, e.g. race 3 pays 50 and names Deep Purple.
                    if (Hat(Globals.currentrace))
                    {
                        Globals.coins += 100;
                        resulttxt.text = firstsuccess;
                    }
                    else
                    {
                        Globals.coins += 50;
                        resulttxt.text = firstsuccessnewhat;
                    }
                }
                else
                {
                    resulttxt.text = firstfailure;
                }
            }
            if (playerposition == 2)
            {
                resulttxt.text = secondplayer;
            }
            if (playerposition == 3)
            {
                resulttxt.text = thirdplayer;
            }
            if (playerposition == 4)
            {
                resulttxt.text = fourthplayer;
            }
        }

        // Update is called once per frame
        public Transform duck;
        public Transform enemy1;
        public Transform enemy2;
        public Transform enemy3;
        public GameObject[] disqualified;
        public int playerposition;

        public TextMesh resulttxt;
        public List<SpriteRenderer> bgs;
        public Sprite beginnerbg;
        public Sprite amateurbg;
        public Sprite expertbg;
        void Update()
        {
        }
        /// <summary>
        /// The slot holds a racer code: 1 is the player and 2–4 are enemies 1–3. The matching
        /// sprite moves to ypos and the slot's disqualified marker is hidden. For the player the
        /// place is input + 1, so slot 1 means second.
        /// </summary>
        void SetUpPosition(int input, float ypos)
        {
            if (Globals.results[input] == 1)
            {
                playerposition = input + 1;
                duck.SetPosY(ypos);
                disqualified[input].SetActive(false);
            }
            if (Globals.results[input] == 2)
            {
                enemy1.SetPosY(ypos);
                disqualified[input].SetActive(false);
            }
            if (Globals.results[input] == 3)
            {
                enemy2.SetPosY(ypos);
                disqualified[input].SetActive(false);
            }
            if (Globals.results[input] == 4)
            {
                enemy3.SetPosY(ypos);
                disqualified[input].SetActive(false);
            }
        }
        /// <summary>
        /// True only for the races whose prize is a hat: 4, 8 and 12.
        /// </summary>
        bool Hat(int input)
        {
            switch (input)
            {
                case 4:
                    return true;
                case 8:
                    return true;
                case 12:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Prize names for races 1–12. The English colour names contain a line break and the French
        /// ones do not; any other race gives an empty string.
        /// </summary>
        string GetPrize(int input)
        {
            switch (input)
            {
                case 1:
                    return MultiTranslate("Juicy\nOrange", "Juicy Orange");
                case 2:
                    return MultiTranslate("Crazy\nRed", "Crazy Red");
                case 3:
                    return MultiTranslate("Deep\nPurple", "Deep Purple");
                case 4:
                    return MultiTranslate("bowler hat", "bowler hat");
                case 5:
                    return MultiTranslate("Boring\nGrey", "Boring Grey");
                case 6:
                    return MultiTranslate("Midnight\nBlack", "Midnight Black");
                case 7:
                    return MultiTranslate("Pretty\nPink", "Pretty Pink");
                case 8:
                    return MultiTranslate("propeller hat", "propeller hat");
                case 9:
                    return MultiTranslate("Snow\nWhite", "Snow White");
                case 10:
                    return MultiTranslate("Lime\nGreen", "Lime Green");
                case 11:
                    return MultiTranslate("Sky\nBlue", "Sky Blue");
                case 12:
                    return MultiTranslate("liberty spikes", "liberty spikes");
            }
            return "";
        }

        /// <summary>
        /// Returns the English text for English and for any language other than French.
        /// </summary>
        string MultiTranslate(string english, string french)
        {
            if (G.language == G.Languages.English)
            {
                return english;
            }
            else if (G.language == G.Languages.French)
            {
                return french;
            }
            return english;
        }
    }

}
