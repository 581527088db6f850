/*
 * Fills the standings screen shown between tournament qualifier races and handles its two buttons.
 * Init reads the current area and the shared Tournament state to fill the header and the ranked
 * team rows. NextButton either starts the next race or, after the last one, ends the tournament
 * and records the result. ExitButton asks for confirmation before abandoning the tournament. Both
 * ways out restore the main duck saved before the tournament.
 */
using UnityEngine;
using static WorldMap;
using TMPro;
using System.Linq;
using UnityEngine.UI;
using Mivoza;
using System;
using GameAnalyticsSDK;

public class TournamentStandingsManager : MonoBehaviour
{
	public AreaIcon[] areaIcons;
	public Capsule[] capsules;
	public TextMeshProUGUI title;
	public TextMeshProUGUI subtitle;
	public Image colourBg;
	public Image icon;

	[Serializable]
	public class AreaIcon
	{
		public Area area;
		public Sprite icon;
	}

	[Serializable]
	public class Capsule
	{
		public TextMeshProUGUI teamName;
		public TextMeshProUGUI points;
	}

	public void Init()
	{
		Area areaId = SaveData.profile.currentArea;
		
		// First throws if no entry matches the area, so areaIcons needs an entry for every area
		// that can host a tournament.
		icon.sprite = areaIcons.First(a => a.area == areaId).icon;
		colourBg.color = GetAreaColour(areaId);
		title.text = GetAreaName(areaId);
		// Race ids are zero-based, so after race 0 this reads "Standings after race 1".
		subtitle.text = "Standings after race " + (Tournament.currentRaceId + 1);

		Tournament.Team[] teams = Tournament.teams.OrderByDescending(t => t.points).ToArray();

		// Rows are filled from highest to lowest points, one capsule per team.
		for (int i = 0; i < teams.Length; i++)
		{
			capsules[i].teamName.text = teams[i].teamName;

			capsules[i].points.text = teams[i].points + "pts";
		}
		Dialogue.Close();
	}

	void Update()
	{
	
	}

	public void ExitButton()
	{
		PopupManager.AddToQueue(new TwoButtonTitle
		{
			title = "Give up?",
			message = "Are you sure you want to exit? You will lose all progress in the tournament",
			rightButtonLabel = "Exit",
			leftButtonLabel = "Cancel",
			rightButtonAction = () =>
			{
				Tournament.inQualifiers = false;
				SaveData.profile.mainDuck = Tournament.mainDuckBeforeTournament;
				Transition.ToScene(WorldMap.GetSceneName(SaveData.profile.currentArea));
			},
			leftButtonAction = () => PopupManager.AddToQueue(new TournamentStandings())
		});
		PopupManager.Close();
	}


	public void NextButton()
	{
		// Race id 2 is the third race, and it ends the qualifiers.
		if (Tournament.currentRaceId == 2)
		{
			// teams[0] is treated as the player's team, and the extra 0.5 settles ties in its
			// favour: at 10 points against 10 it counts as 10.5 and ranks first.
			int myTeam = Array.IndexOf(Tournament.teams.OrderByDescending(t => t.points + (t == Tournament.teams[0] ? 0.5f : 0)).ToArray(), Tournament.teams[0]);

			Tournament.inQualifiers = false;
			InterimCutscene.isPostTournament = true;
			Transition.ToScene("Interim News Studio");
			SaveData.profile.mainDuck = Tournament.mainDuckBeforeTournament;

			if (myTeam == 0)
			{
				InterimCutscene.playerWonTournament = true;
				SaveData.GetOverworldArea(SaveData.profile.currentArea).beatenTournamentQualifiers = true;
				GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Qualifiers " + GetAreaName(SaveData.profile.currentArea));
			}
			else
			{
				GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "Qualifiers " + GetAreaName(SaveData.profile.currentArea));
			}
		}
		else
		{
			Tournament.currentRaceId++;
			Tournament.SetUpQualifierRace();

			DnnTransition.ToScene(Mivoza.Game.sceneName, false);
		}
	}
}
