/*
 * Runs the intro screen where the player picks a starter egg. Awake collects the eggs sorted by
 * their index, reads each egg's name, description and seven letter grades from a JSON resource,
 * and keeps the eggs locked until the opening message has shown. Hovering an egg calls
 * ShowEggStatsPopupForEgg, which fills and slides in a stats popup and voices the egg's
 * description. Pressing Select or the choose button asks for confirmation, after which ChooseDuck
 * stores the grades in duckGrades, locks every egg and starts the hatch animation once the closing
 * message has finished. Escape offers a return to the title screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;
using static Mivoza.Co;

namespace Introducktion
{
    public class IntroEggSelectionManager : MonoBehaviour
    {
        // serializable
        [ Serializable ]
        public class StarterEggInfos
        {
            /// <summary>
            /// The array order must match the eggs' index values, because selectedEggIndex
            /// addresses both this array and the eggs list.
            /// </summary>
            public StarterEggInfo[] eggInfos;

            /// <summary>
            /// Returns seven grades in the fixed order running, swimming, flying, climbing,
            /// jumping, balancing, energy; ShowEggStatsPopupForEgg relies on that order when it
            /// fills the grade images.
            /// </summary>
            public Duck.Stats.Grade[] GetGradesForEgg(int eggIndex)
            {
                StarterEggInfo egg = eggInfos[eggIndex];

                Duck.Stats.Grade[] grades = new Duck.Stats.Grade[7];

                grades[0] = GetGradeFromString(egg.running);
                grades[1] = GetGradeFromString(egg.swimming);
                grades[2] = GetGradeFromString(egg.flying);
                grades[3] = GetGradeFromString(egg.climbing);
                grades[4] = GetGradeFromString(egg.jumping);
                grades[5] = GetGradeFromString(egg.balancing);
                grades[6] = GetGradeFromString(egg.energy);

                return grades;
            }

            /// <summary>
            /// Only an exact, case-sensitive single letter matches; anything else, including
            /// lowercase, empty or null, becomes grade E.
            /// </summary>
            private Duck.Stats.Grade GetGradeFromString(string gradeString)
            {
                if (gradeString == "S")
                {
                    return Duck.Stats.Grade.S;
                }

                if (gradeString == "A")
                {
                    return Duck.Stats.Grade.A;
                }

                if (gradeString == "B")
                {
                    return Duck.Stats.Grade.B;
                }

                if (gradeString == "C")
                {
                    return Duck.Stats.Grade.C;
                }

                if (gradeString == "D")
                {
                    return Duck.Stats.Grade.D;
                }

                return Duck.Stats.Grade.E;
            }
        }

        /// <summary>
        /// JsonUtility fills these fields by name; each stat field holds a grade letter that
        /// GetGradeFromString reads.
        /// </summary>
        [ Serializable ]
        public class StarterEggInfo
        {
            public string name;
            public string description;

            public string running;
            public string swimming;
            public string flying;
            public string climbing;
            public string jumping;
            public string balancing;
            public string energy;
        }

        public static IntroEggSelectionManager instance;

        public bool keyboardControls;

        public GameObject eggStatsPopup;
        public TextMeshProUGUI topText;
        public IntroEggSelectionChooseButton chooseButton;
        public GameObject particlesContainer;
        public ParticleSystem chooseClickParticles;

        public Image runningGrade;
        public Image swimmingGrade;
        public Image flyingGrade;
        public Image climbingGrade;
        public Image jumpingGrade;
        public Image balancingGrade;
        public Image energyGrade;

        [ Header( "Sprites" ) ]
        public Sprite gradeE;
        public Sprite gradeD;
        public Sprite gradeC;
        public Sprite gradeB;
        public Sprite gradeA;
        public Sprite gradeS;

        private List< IntroEggSelectionEgg > eggs;
        private StarterEggInfos              starterEggInfos;

        /// <summary>
        /// The egg most recently hovered or clicked; it picks the egg info for the stats popup, the
        /// confirmation message and ChooseDuck.
        /// </summary>
        private int selectedEggIndex;
        /// <summary>
        /// Set once a duck is confirmed; after that, OnChooseButtonClick does nothing.
        /// </summary>
        internal bool     eggChosen;
        private string   goodChoiceText;
        public  AnimationCurve bounce;

        /// <summary>
        /// Indexed by the clip id passed to ShowMessage: the egg index for descriptions, 2 for the
        /// opening message and 5 after a choice.
        /// </summary>
        public          VoiceClip[] voices;
        private         int         voiceId;

        private void Awake()
        {
            instance = this;
            // Sorting by index makes an egg's list position equal to its index, which Update and
            // the popup code rely on.
            eggs     = FindObjectsOfType< IntroEggSelectionEgg >( true ).OrderBy( egg => egg.index ).ToList();

            TextAsset eggInfosTextAsset = ResourcesCache.LoadTextAsset( "Introducktion/StarterEggInfos" );
            starterEggInfos = JsonUtility.FromJson< StarterEggInfos >( eggInfosTextAsset.text );

            eggChosen       = false;

            // The resource is split on '|', and only its first part is used, as the message shown
            // after a choice.
            string[] choiceAdditionalMessages =
                ResourcesCache.LoadTextAsset( "Introducktion/IntroEggSelectionAdditionalText" ).text.Split( '|' );

            goodChoiceText = choiceAdditionalMessages[ 0 ];

            eggStatsPopup.SetActive( false );

            bounce.PrintCode();

            // The eggs stay non-interactable for 2.5 s (a 0.5 s wait plus 2 s of message). If
            // nothing is selected after that, the first egg gets a hover.
            eggs.ForEach( egg => egg.interactable = false );

            Wait( 0.5f )
                .Then( () => ShowMessage( "Pick an egg, any egg!", 2 ) )
                .Wait( 2f )
                .Then( () =>
                       {
                           eggs.ForEach( egg => egg.interactable = true );

                           if ( EventSystem.current.currentSelectedGameObject == null )
                           {
                               eggs[ 0 ].OnHoverEnter();
                           }
                       } );
        }

        private void Update()
        {
            // Select on the focused egg confirms it if it is already highlighted and otherwise
            // clicks it. It does nothing when no object with an egg component is focused.
            if ( GameInputManager.GetKeyDown( GameInputManager.Control.Select ) )
            {
                GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;

                if ( currentSelectedGameObject.IsUnityNull() )
                {
                    return;
                }

                IntroEggSelectionEgg egg = currentSelectedGameObject.GetComponent< IntroEggSelectionEgg >();

                if ( egg.IsUnityNull() )
                {
                    return;
                }

                selectedEggIndex = egg.index;

                if ( eggs[ selectedEggIndex ].highlighted )
                {
                    OnChooseButtonClick();
                }
                else
                {
                    eggs[ selectedEggIndex ].OnClick();
                }
            }

            eggStatsPopup.transform.GetChild( 0 ).Float( -1 );

            if ( Input.GetKeyDown( KeyCode.Escape ) )
            {
                // Escape only queues a confirmation; the title screen loads only on "Yes".
                PopupManager.AddToQueue( new TwoButtonTitle
                                         {
                                             title            = "Exit?",
                                             message          = "Are you sure you want to return to the title screen?",
                                             rightButtonLabel = "Yes",
                                             rightButtonAction = () =>
                                                                 {
                                                                     Transition.ToScene( "Title Screen" );
                                                                 },
                                             leftButtonLabel = "No"
                                         } );
            }
        }

        public void OnChooseButtonClick()
        {
            // Blocks a second confirmation while a popup is showing or after a duck has been
            // chosen. Answering "No" returns focus to the egg.
            if ( eggChosen || PopupManager.popupShowing )
            {
                return;
            }

            PopupManager.AddToQueue( new TwoButtonTitle
                                     {
                                         title       = "Your new duck",
                                         message     = $"Are you sure you want to choose {starterEggInfos.eggInfos[ selectedEggIndex ].name} duck?",
                                         rightButtonLabel = "Yes",
                                         rightButtonAction = ChooseDuck,
                                         leftButtonAction = () => eggs[ selectedEggIndex ].GetComponent< Selectable >().Select(),
                                         leftButtonLabel = "No"
                                     } );
        }

        public static Duck.Stats.Grade[] duckGrades;

        public TextMeshProUGUI eggStatsTitle;

        private bool readyToSelectEgg;


        private void ChooseDuck()
        {
            // Set first so later clicks and Select presses stop at the guard in
            // OnChooseButtonClick.
            eggChosen = true;

            HideEggStatsPopup();

            eggs.ForEach( egg =>
                          {
                              egg.interactable                          = false;
                              egg.GetComponent< Selectable >().interactable = false;
                          } );

            // The chosen grades are published in the static duckGrades for use outside this class.
            duckGrades = starterEggInfos.GetGradesForEgg( selectedEggIndex );

            ShowMessage( goodChoiceText, 5 );

            // This first waits for scrolling to begin and then for it to end; without the first
            // wait, the second could pass before the message starts. One more second follows
            // before the dialogue is closed and the hatch starts.
            WaitUntil( Dialogue.IsTextScrolling )
                .WaitUntil( () => !Dialogue.IsTextScrolling() )
                .Wait( 1f )
                .Then( () =>
                       {
                           Dialogue.EndImmediately();
                           particlesContainer.SetActive( false );
                           HatchAnimationManager.instance.TriggerHatchAnimation();
                       } );
        }

        private Routine messageWaitRoutine;
        private Routine statsWaitRoutine;

        public void ShowEggStatsPopupForEgg( int eggIndex, float xPosition )
        {
            // All eggs except the hovered one are disabled, and the 0.1 s wait below re-enables
            // them.
            foreach ( IntroEggSelectionEgg egg in eggs )
            {
                egg.interactable = false;
            }

            eggs[ eggIndex ].interactable = true;
            selectedEggIndex              = eggIndex;

            StarterEggInfo selectedEggInfo = starterEggInfos.eggInfos[ selectedEggIndex ];

            bool wasActive = eggStatsPopup.activeSelf;

            // An already open popup slides out first. The new one then waits 0.2 s instead of 0.1
            // s, the length of that hide, before its content changes.
            if ( wasActive )
            {
                HideEggStatsPopup();
            }

            // Stopping the pending routine means that quickly hovering across several eggs shows
            // only the last one.
            if ( statsWaitRoutine != null && statsWaitRoutine.running )
            {
                statsWaitRoutine.Stop();
            }

            // The popup is filled after the wait, then slides its local y from 800 down to 300
            // over 0.7 s, shaped by the bounce curve.
            statsWaitRoutine = Wait( wasActive ? 0.2f : 0.1f )
                .Then( () =>
                       {
                           eggStatsPopup.transform.SetScaleXYZ( 1f );
                           eggStatsPopup.transform.position = new Vector3( xPosition, eggStatsPopup.transform.position.y, 0 );
                           eggStatsPopup.SetActive( true );
                           eggStatsTitle.text = selectedEggInfo.name;

                           Duck.Stats.Grade[] gradesForEgg = starterEggInfos.GetGradesForEgg( selectedEggIndex );

                           runningGrade.sprite   = GetSpriteForGrade( gradesForEgg[ 0 ] );
                           swimmingGrade.sprite  = GetSpriteForGrade( gradesForEgg[ 1 ] );
                           flyingGrade.sprite    = GetSpriteForGrade( gradesForEgg[ 2 ] );
                           climbingGrade.sprite  = GetSpriteForGrade( gradesForEgg[ 3 ] );
                           jumpingGrade.sprite   = GetSpriteForGrade( gradesForEgg[ 4 ] );
                           balancingGrade.sprite = GetSpriteForGrade( gradesForEgg[ 5 ] );
                           energyGrade.sprite    = GetSpriteForGrade( gradesForEgg[ 6 ] );
                       } )
                .Animate( 0.7f,
                          f => eggStatsPopup.transform.SetLocalPosY( f.Lerp( 800f, 300f ) ),
                          bounce );

            // A description still waiting from an earlier hover is cancelled, and any open
            // dialogue bubble is closed before the new one is queued.
            if ( messageWaitRoutine != null && messageWaitRoutine.running )
            {
                messageWaitRoutine.Stop();
            }

            if ( Dialogue.script is not null )
            {
                if ( Dialogue.instance.bubble.showing || Dialogue.instance.bubble.simple )
                {
                    Dialogue.Close();
                }
            }

            // The description appears 0.5 s later, with the voice clip whose index equals the
            // egg's index.
            messageWaitRoutine = Wait( 0.5f )
                .Then( () => ShowMessage( selectedEggInfo.description, eggIndex ) );

            Wait( 0.1f )
                .Then( () =>
                       {
                           foreach ( IntroEggSelectionEgg egg in eggs )
                           {
                               egg.interactable = true;
                           }
                       } );

            // The hovered egg's Selectable stays off for 1 s while the others are on; after that
            // it is turned back on and selected.
            eggs.ForEach( egg => egg.GetComponent< Selectable >().interactable = true );
            eggs[ selectedEggIndex ].GetComponent< Selectable >().interactable = false;
            Wait( 1f )
                .Then( () =>
                       {
                           eggs[ selectedEggIndex ].GetComponent< Selectable >().interactable = true;
                           eggs[ selectedEggIndex ].GetComponent< Selectable >().Select();
                       } );
        }

        AudioSource voice;

        /// <summary>
        /// Shows a simple dialogue bubble with no speaker name. After 0.5 s it fades any previous
        /// voice out over 0.1 s and plays voices[clipId].
        /// </summary>
        void ShowMessage( string message, int clipId )
        {
            Dialogue.SetName( "" );
            Dialogue.scale           = 1.3f;
            Dialogue.canvasSortOrder = 2;
            Dialogue.ShowSimple( message,
                                 new Vector2( 0f,
                                              -0.325f ),
                                 1000f,
                                 new Vector3( Screen.width / 2f,
                                              -Screen.height / 2f ),
                                 Dialogue.TextStyle.Normal );

            Wait( 0.5f ).Then( () =>
                                    {
                                        if ( voice )
                                        {
                                            // The old source is held in a local variable, so the
                                            // fade keeps acting on it after voice is replaced
                                            // below.
                                            AudioSource oldVoice    = voice;
                                            float       startVolume = oldVoice.volume;
                                            Animate( 0.1f,
                                                              f => oldVoice.volume = f.Lerp( startVolume,
                                                                  0f ),
                                                              Mivoza.Co.Ease.Linear );
                                        }

                                        voice = voices[ clipId ].Play();
                                    } );
        }

        public void HideEggStatsPopup()
        {
            // The slide starts from the current y, so hiding during the slide-in continues from
            // where the popup is; the popup is deactivated only after it reaches 800.
            float startValue = eggStatsPopup.transform.localPosition.y;
            Animate( 0.2f,
                          f => eggStatsPopup.transform.SetLocalPosY( f.Lerp( startValue,
                              800f ) ),
                          Mivoza.Co.Ease.In )
                .Then( () => eggStatsPopup.SetActive( false ) );
        }

        Sprite GetSpriteForGrade( Duck.Stats.Grade grade )
        {
            // Any other grade falls back to gradeE, matching the E fallback in GetGradeFromString.
            switch ( grade )
            {
                case Duck.Stats.Grade.S: return gradeS;

                case Duck.Stats.Grade.A: return gradeA;

                case Duck.Stats.Grade.B: return gradeB;

                case Duck.Stats.Grade.C: return gradeC;

                case Duck.Stats.Grade.D: return gradeD;

                default: return gradeE;
            }
        }
    }
}
