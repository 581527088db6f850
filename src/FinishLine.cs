/*
 * Records the order in which race ducks cross this trigger and turns that order into results.
 * OnTriggerEnter adds each duck once to the static finishedDucks list. Update polls the list: once
 * the player has finished, a 3-second countdown ends the race; the race also ends when every duck
 * has finished, and an intro race leaves after the first finish. EndRace appends unfinished ducks
 * by distance, derives the player's rank, and records opponent, champion, prize and tournament
 * outcomes before the next scene or the standings popup. With finalRace set, Update does nothing
 * and only the trigger and ShootConfetti are used.
 */
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;
using System.Linq;
using Mivoza;

#region CLASS_FinishLine
public class FinishLine : MonoBehaviour
{
    #region Public Variables

    /// <summary>
    /// Counts down only while the player is in finishedDucks.
    /// </summary>
    float timeOutDelay = 3;
    public string winningDuckName = "";
    #endregion

    #region MonoBehaviour Methods

    private void Start()
    {
        // Static fields outlive scene loads, so the list is replaced for each new race.
        finishedDucks = new List<RaceDuck>();
    }

    bool raceOver = false;
    public AudioClip confettiSound;
    public ParticleSystem[] confettis;

    public static List<RaceDuck> finishedDucks = new List<RaceDuck>();
    static int movements;


    public bool finalRace;
    public void ShootConfetti()
    {
        foreach (var confetti in confettis)
        {
            confetti.Play();
        }

        SFX.PlayClip(confettiSound);

        RumbleManager.Fast();
    }

    void Update()
    {
        if(raceOver) return;
        if(finalRace) return;
        if(finishedDucks.Contains(Race.instance.playerDuck))
        {
            Race.instance.Finish();
            timeOutDelay -= Time.deltaTime;
            if(timeOutDelay <= 0)
                EndRace();
        }
        
        // The count comparison relies on OnTriggerEnter never adding a duck twice.
        if(finishedDucks.Count == Race.instance.raceDucks.Count)
        {
            EndRace();
        }
        // In an intro race, the first finisher fades the music and moves to the news studio after
        // 1 second; raceOver stops further polling.
        if(Race.instance.raceSettings.introRace)
        {
            if(finishedDucks.Count > 0)
            {
                Race.instance.FadeOutMusic();
                Co.Wait(1).Then(() => {
                    DnnTransition.ToScene("Intro News Studio");
                });
                raceOver = true;
            }
        }
    }

    /// <summary>
    /// Forces a win: the player ranks first, every other duck follows in order of distance to the
    /// line, and the same tournament or results flow as EndRace follows.
    /// </summary>
    public void DebugWinRace()
    {
        finishedDucks = new List<RaceDuck>(){Race.instance.playerDuck};
        
        List<RaceDuck> unfinishedDucks = Race.instance.raceDucks.Where(rd => !finishedDucks.Contains(rd)).OrderBy(LazyDistance).ToList();

        //The player placed 1st
        int rank = 0;

        RaceResults.RaceResultsManager.PopulatePodiumDucks(finishedDucks.Select(rd => rd.duck).ToList(), rank);

        finishedDucks.AddRange(unfinishedDucks);


        
        Race.instance.FadeOutMusic();

        if(Tournament.inQualifiers)
        {
            var finalList = finishedDucks.Concat(unfinishedDucks).ToList();

            // Teams and raceDucks are matched by index for the first four entries; points come
            // from each duck's first index in the combined list.
            for (int i = 0; i < 4; i++)
            {
                Tournament.teams[i].points += GetPoints(finalList.IndexOf(Race.instance.raceDucks[i]));
            }
                
            PopupManager.AddToQueue(new TournamentStandings());
        }
        else
        {
            if(Tournament.inChampionRace)
            {
                Debug.Log("winning champion race");
                Debug.Log("current area: " + SaveData.profile.currentArea);
                Tournament.inChampionRace = false;
                SaveData.GetOverworldArea(SaveData.profile.currentArea).beatenTournamentChampion = true;
            }
            Transition.ToScene("Race Results");
        }
    }

    void EndRace()
    {
        if(raceOver) return;
        raceOver = true;

        string[] placements = {"1st", "2nd", "3rd", "4th"};
        // The player's index in the finish order is the rank, where 0 means first.
        int rank = System.Array.IndexOf(finishedDucks.ToArray(), Race.instance.playerDuck);
        print("Race over - you came " + placements[rank]);
        // Ducks still racing are ordered by straight-line distance to this line, closest first,
        // and placed after all finishers.
        List<RaceDuck> unfinishedDucks = Race.instance.raceDucks.Where(DuckHasNotFinished).OrderBy(LazyDistance).ToList();

        finishedDucks.AddRange(unfinishedDucks);

        RaceResults.RaceResultsManager.PopulatePodiumDucks(finishedDucks.Select(rd => rd.duck).ToList(), rank);

        bool prizes = false;

        if(Race.overworldDuckOpponent != null)
        {
            if(rank == 0)
            {
                SaveData.WinRaceAgainstDuck(Race.overworldDuckOpponent, Race.areaRaceId, Race.recruitAfterRace);
            }
            else
            {
                SaveData.LoseRaceAgainstDuck(Race.overworldDuckOpponent, Race.areaRaceId);
            }
        }

        if(rank == 0)
        {
            // A win earns prizes outside qualifiers, and within qualifiers only when currentRaceId
            // is 2.
            if(!Tournament.inQualifiers || Tournament.currentRaceId == 2)
            {
                prizes = true;
            }
        }
        Race.instance.FadeOutMusic();

        // After 1 second, qualifiers show the standings popup and any other race loads the results
        // scene.
        Co.Wait(1).Then(() =>
        {
            if(Tournament.inQualifiers)
            {
                var finalList = finishedDucks.Concat(unfinishedDucks).ToList();

                for (int i = 0; i < 4; i++)
                {
                    Tournament.teams[i].points += GetPoints(finalList.IndexOf(Race.instance.raceDucks[i]));
                }
                
                PopupManager.AddToQueue(new TournamentStandings());
            }
            else
            {
                Transition.ToScene("Race Results");
            }
        });

        // The champion flag is cleared win or lose; only a first place marks the current area's
        // champion beaten and reports a completed progression.
        if(Tournament.inChampionRace)
        {
            
            print("In champion race");
            Tournament.inChampionRace = false;
            if(rank == 0)
            {
                prizes = true;
                print("setting beat champion to true");
                SaveData.GetOverworldArea(SaveData.profile.currentArea).beatenTournamentChampion = true;
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, $"Champion {WorldMap.GetAreaName(SaveData.profile.currentArea)}");
            }
            else
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, $"Champion {WorldMap.GetAreaName(SaveData.profile.currentArea)}");
            }
        }

        if(prizes)
        {
            PrizeRevealScene.PrizeRevealManager.AddPrizesToInventory();
        }
    }

    int GetPoints(int position)
    {
        // Index 0 earns 5 points, 1 earns 3, 2 earns 1 and 3 earns 0.
        int[] points = {5, 3, 1, 0};
        return points[position];
    }

    float LazyDistance(RaceDuck raceDuck)
    {
        return Vector3.Distance(raceDuck.rigidbody.position, transform.position);
    }

    bool DuckHasNotFinished(RaceDuck raceDuck)
    {
        return !finishedDucks.Contains(raceDuck);
    }
    #endregion
    void OnDrawGizmos() 
    {
        Gizmos.color = Color.yellow;
        Gizmos.matrix = this.transform.localToWorldMatrix;
        Gizmos.DrawWireCube(GetComponent<BoxCollider>().center, GetComponent<BoxCollider>().size);
    }

    void OnTriggerEnter(Collider other) 
    {
        // Searching parents lets colliders on child objects count for their duck.
        if(other.transform.GetComponentInParent(out RaceDuck raceDuck))
        {
            // An empty list means this is the first duck across, so its name is kept and confetti
            // fires.
            if(finishedDucks.Count == 0)
            {
                winningDuckName = raceDuck.duck.name;
                ShootConfetti();
            }

            if (finishedDucks.Contains(raceDuck))
                return;
            finishedDucks.Add(raceDuck);

            // The duck's own Finish runs 1 second after it crosses.
            Co.Wait(1).Then(raceDuck.Finish);
        }
    }
}
#endregion
