/*
 * Turns a dialogue script held in a TextAsset into a list of Dialogue.Instruction objects, with
 * one row per line and fields separated by '|'. ConvertToInstructions reads the method name in the
 * first field of each row and builds the matching instruction. SkipIf and GotoIf rows get a
 * predicate from ConvertToCondition, and Show rows get one callback per option from
 * ConvertToAction. Both converters choose a case by a substring or exact match on a keyword, and
 * take any argument from the text after the first '-'. Cinematic rows also register camera data
 * with OverworldNpcManager while the script is being parsed.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Overworld;
using UnityEngine;
using Mivoza;

/// <summary>
/// Every member is static, and deriving from MonoBehaviour lets the code call its static print for
/// logging.
/// </summary>
public class SerialisedDialogue : MonoBehaviour
{
    #region Build Dialogue Object

    /// <summary>
    /// Maps one action keyword to a callback. Cases are tried from top to bottom and the first test
    /// that passes wins, so a keyword containing an earlier keyword as a substring is taken by that
    /// earlier case. For example, any text holding "Print" is treated as a print before the exact
    /// "null" test is reached. Where an argument is used, it is the second part of a '-' split:
    /// "GiveCoins-50" calls AddCoins(50) through ToInt.
    /// </summary>
    private static Action ConvertToAction(string actionText)
    {
        // Chained actions: "A&&B" is split, each part is converted recursively, and the results
        // are combined into one multicast delegate that runs the parts in order. Starting from
        // null works because adding a delegate to null yields that delegate, and a part that
        // converts to null adds nothing. The parts are not trimmed.
        if (actionText.Contains("&&"))
        {
            Action result = null;
            var actions = actionText.Split("&&", StringSplitOptions.None);
            foreach (var action in actions)
            {
                result += ConvertToAction(action);
            }

            return result;
        }
        
        if (actionText.Contains("Print"))
        {
            // Prints the whole text with every "Print-" removed, so "Print-hello" prints "hello"
            // each time the action runs.
            return () => print(actionText.Replace("Print-", ""));
        }

        // The literal "null" means the option has no callback, and the caller stores null in its
        // action list.
        if (actionText == "null")
        { 
            return null;   
        }
        if (actionText.Contains("EndImmediately"))
        {
            return Dialogue.EndImmediately;
        }
        if (actionText.Contains("MoveBack"))
        {
            // In this lambda and most below, the argument is parsed only when the action runs, so
            // bad argument text fails at that moment and not at load. For example, "MoveBack-2"
            // calls Dialogue.MoveBack(2).
            return () =>
            {
                Dialogue.MoveBack(actionText.Split('-')[1].ToInt());
            };
        }
        if (actionText.Contains("Skip"))
        {
            return () =>
            {
                Dialogue.Skip(actionText.Split('-')[1].ToInt());
            };
        }
        // These are exact matches. They set the global AudioListener volume, which covers all
        // audio, to 0 and back to 1.
        if (actionText == "MuteGame")
        {
            return () =>
            {
                AudioListener.volume = 0;
            };
        }
        if (actionText == "UnMuteGame")
        {
            return () =>
            {
                AudioListener.volume = 1;
            };
        }
        // These method groups bind to the OverworldNpcManager.instance that exists when the script
        // is converted, not the one present when the option is chosen.
        if (actionText == "Race")
        {
            return OverworldNpcManager.instance.OpenRaceScene;
        }
        if (actionText == "Shop")
        {
            return OverworldNpcManager.instance.OpenShop;
        }
        if (actionText.Contains("Scene"))
        {
            return () =>
            {
                OverworldNpcManager.instance.ChangeScene(actionText.Split('-')[1]);
            };
        }
        if (actionText.Contains("GiveCoins"))
        {
            return () =>
            {
                SaveData.AddCoins(actionText.Split('-')[1].ToInt());
            };
        }
        if (actionText.Contains("GiveSpecialItem"))
        {
            return () =>
            {
                Inventory.AddItem(new SpecialItem(actionText.Split('-')[1].ToInt()), -1);
            };
        }
        // Adds the item and records its id in abilityItemIdsReceived, which the
        // HasReceivedAbilityItem condition reads. It then queues a popup with a canvas sort order
        // one above the dialogue's, so Unity draws the popup over the dialogue canvas.
        if (actionText.Contains("GiveAbilityItem"))
        {
            return () =>
            {
                var abilityId = actionText.Split('-')[1].ToInt();
                Inventory.AddItem(new AbilityItem(abilityId), -1);
                SaveData.profile.abilityItemIdsReceived.Add(abilityId);
                PopupManager.AddToQueue(
                    new NewThing
                    {
                        canvasSortOrder = Dialogue.canvasSortOrder + 1
                    }.InitItem(new AbilityItem(abilityId)));
            };
        }
        // The popup shows SpecialItem 22 when cloudElevatorsUnlocked holds at least three entries,
        // and SpecialItem 3 otherwise. That count is read after AddCloudElevatorGem has run. Text
        // that also contains "First", such as "GiveCloudElevatorGemFirst", additionally sets
        // collectedFirstCloudKey.
        if (actionText.Contains("GiveCloudElevatorGem"))
        {
            return () =>
            {
                Inventory.AddCloudElevatorGem();
                int keyId = SaveData.profile.cloudElevatorsUnlocked.Count >= 3 ? 22 : 3;
                if (actionText.Contains("First"))
                {
                    SaveData.profile.collectedFirstCloudKey = true;
                }
                PopupManager.AddToQueue(
                    new NewThing
                    {
                        canvasSortOrder = Dialogue.canvasSortOrder + 1
                    }.InitItem(new SpecialItem(keyId)));
            };
        }
        // Records the duck id. The HasIncrementedSkillKeyProgress condition looks for this id, and
        // ReadyToCollectCloudSkillGem needs at least three entries.
        if(actionText.Contains("IncrementCloudSkillGemProgress"))
        {
            return () =>
            {
                int duckId = actionText.Split('-')[1].ToInt();
                SaveData.profile.cloudKingdomSkillDucksDefeated.Add(duckId);
            };
        }
        if (actionText.Contains("CollectCloudSkillGem"))
        {
            return () =>
            {
                SaveData.profile.collectedCloudKingdomSkillKey = true;
            };
        }
        if(actionText.Contains("CollectCloudPrincessGem"))
        {
            return()=>
            {
                SaveData.profile.collectedCloudPrincessGem = true;
            };
        }
        if (actionText.Contains("LoseFish"))
        {
            return () =>
            {
                Inventory.RemoveItems(new Fish(actionText.Split('-')[1].ToInt(), 1), 1);
            };
        }
        // The argument must be a SaveData.OverworldResource name. Enum.Parse is case-sensitive and
        // throws on an unknown name when the action runs. The resource is marked Found, which is
        // what HasUnlockedResource tests.
        if (actionText.Contains("UnlockResource"))
        {
            return () =>
            {
                var resource = Enum.Parse<SaveData.OverworldResource>(actionText.Split('-')[1]);
                SaveData.SetOverworldResourceStatus(resource, SaveData.OverworldResourceStatus.Found);
                PopupManager.AddToQueue(
                    new NewThing
                    {
                        canvasSortOrder = Dialogue.canvasSortOrder + 1
                    }.InitResource(resource));
            };
        }
        if (actionText.Contains("ShowSpecialItemPopup"))
        {
            return () =>
            {
                int specialItemId = actionText.Split('-')[1].ToInt();
                PopupManager.AddToQueue(
                    new NewThing
                    {
                        canvasSortOrder = Dialogue.canvasSortOrder + 1
                    }.InitItem(new SpecialItem(specialItemId)));
            };
        }
        if (actionText.Contains("DoFlockCheck"))
        {
            return () =>
            {
                var character = Enum.Parse<SaveData.OverworldCharacter>(actionText.Split('-')[1]);
                SaveData.profile.completedFlockChecks.Add(character);
            };
        }
        // Marks the character Unlocked. The inventory gets an item only when
        // FromOverworldCharacter returns one; a null result adds nothing.
        if (actionText.Contains("UnlockCharacter"))
        {
            return () =>
            {
                var character = Enum.Parse<SaveData.OverworldCharacter>(actionText.Split('-')[1]);
                SaveData.SetCharacterStatus(character, SaveData.OverworldCharacterStatus.Unlocked);
                var item = AnimalItem.FromOverworldCharacter(character);
                if (item != null)
                    Inventory.AddItem(item, -1);
            };
        }
        if (actionText.Contains("UnlockHotAirBalloon"))
        {
            return () =>
            {
                SaveData.profile.hasUnlockedHotAirBalloon = true;
            };
        }
        if (actionText.Contains("CookingTutorial"))
        {
            return () =>
            {
                Dialogue.EndImmediately();
                MonaTutorial.instance.Begin();
            };
        }
        if (actionText.Contains("ChameleonEmotion"))
        {
            return () =>
            {
                Chameleon.instance.TransitionToEmotion(Enum.Parse<Chameleon.ChameleonEmotion.Emotion>(actionText.Split('-')[1]));
            };
        }

        if (actionText.Contains("GiveChampionCrown"))
        {
            return () =>
            {
                Inventory.AddItem(new Hat(37), -1);
                PopupManager.AddToQueue(new NewThing
                {
                    canvasSortOrder = Dialogue.canvasSortOrder + 1
                }.InitItem(new Hat(37)));
            };
        }

        // No case matched, so the error is logged and null is returned, the same result as the
        // literal "null".
        print($"DIALOGUE ERROR: no action found for '{actionText}'");
        return null;
    }
    
    /// <summary>
    /// Maps a condition keyword to a predicate, trying cases from top to bottom by substring in the
    /// same way as ConvertToAction. Each predicate reads SaveData or Inventory afresh every time it
    /// is evaluated, so its answer follows the current save. For example, "HasCoins-100" is true
    /// while the profile holds 100 or more coins. Text that matches no case logs an error and
    /// yields null.
    /// </summary>
    private static Func<bool> ConvertToCondition(string conditionText)
    {
        if (conditionText.Contains("HasCoins"))
        {
            return () =>
            {
                Debug.Log("checking coin count...");
                Debug.Log("Coin count: " + SaveData.profile.coins);
                return SaveData.profile.coins >= conditionText.Split('-')[1].ToInt();
            };
        }
        if (conditionText.Contains("HasDoneFlockCheck"))
        {
            return () =>
            {
                var character = Enum.Parse<SaveData.OverworldCharacter>(conditionText.Split('-')[1]);
                return SaveData.profile.completedFlockChecks.Contains(character);
            };
        }
        if (conditionText.Contains("HasFlockMembers"))
        {
            return () =>
            {
                return SaveData.profile.flockDucks.Count >= conditionText.Split('-')[1].ToInt();
            };
        }
        if (conditionText.Contains("HasDefeated"))
        {
            return () =>
            {
                // This case uses int.Parse instead of ToInt, so the argument must be plain integer
                // text, or a FormatException is thrown on evaluation.
                return SaveData.HasDefeatedDuck(int.Parse(conditionText.Split('-')[1]));
            };
        }
        if (conditionText.Contains("HasSpecialItem"))
        {
            return () =>
            {
                return Inventory.GetCount(new SpecialItem(conditionText.Split('-')[1].ToInt())) > 0;
            };
        }
        if (conditionText.Contains("HasReceivedAbilityItem"))
        {
            return () =>
            {
                return SaveData.profile.abilityItemIdsReceived.Contains(conditionText.Split('-')[1].ToInt());
            };
        }
        if (conditionText.Contains("HasFish"))
        {
            return () =>
            {
                // The argument is a comma list, such as "HasFish-3,7". The result is true only
                // when every id is in fishCaught and the inventory holds a Fish with that id and a
                // stack count above zero. Select is lazy, so ids are parsed as All walks them, and
                // All stops at the first id that fails.
                var fishIds = conditionText.Split('-')[1].Split(',').Select(id => id.ToInt());
                return fishIds.All(id => SaveData.profile.fishCaught.Contains(id) && Inventory.GetItem<Fish>(id) != null && Inventory.GetItem<Fish>(id).stackCount > 0);
            };
        }
        if (conditionText.Contains("HasUnlockedResource"))
        {
            return () =>
            {
                return SaveData.GetOverworldResourceStatus(Enum.Parse<SaveData.OverworldResource>(conditionText.Split('-')[1])) == SaveData.OverworldResourceStatus.Found;
            };
        }
        if (conditionText.Contains("HasIncrementedSkillKeyProgress"))
        {
            return () =>
            {
                int duckId = conditionText.Split('-')[1].ToInt();
                return SaveData.profile.cloudKingdomSkillDucksDefeated.Contains(duckId);
            };
        }

        if (conditionText.Contains("ReadyToCollectCloudSkillGem"))
        {
            return () =>
            {
                // True once at least three duck ids are recorded and the gem is not yet collected,
                // so it turns false after the CollectCloudSkillGem action runs.
                return SaveData.profile.cloudKingdomSkillDucksDefeated.Count >= 3 && !SaveData.profile.collectedCloudKingdomSkillKey;
            };

        }
        if (conditionText.Contains("HasCollectedCloudSkillGem"))
        {
            return () =>
            {
                return SaveData.profile.collectedCloudKingdomSkillKey;
            };
        }
        if (conditionText.Contains("HasCollectedCloudPrincessGem"))
        {
            return () =>
            {
                return SaveData.profile.collectedCloudPrincessGem;
            };
        }

        if (conditionText.Contains("TournamentTicket"))
        {
            return () =>
            {
                Debug.Log($"Contains special {Inventory.ContainsItem(new SpecialItem(conditionText.Split('-')[1].ToInt()))}");
                return Inventory.ContainsItem(new SpecialItem(conditionText.Split('-')[1].ToInt()));
            };
        }
        // InFlock also counts as unlocked, so this stays true after the character joins the flock;
        // CharacterInFlock below is the narrower test.
        if (conditionText.Contains("CharacterUnlocked"))
        {
            return () =>
            {
                var character = Enum.Parse<SaveData.OverworldCharacter>(conditionText.Split('-')[1]);
                var status = SaveData.GetCharacterStatus(character);
                return status == SaveData.OverworldCharacterStatus.Unlocked || status == SaveData.OverworldCharacterStatus.InFlock;
            };
        }
        // Unlike the other cases, the character is parsed and its status logged while the script
        // is converted. Only the status comparison waits until evaluation.
        if (conditionText.Contains("CharacterInFlock"))
        {
            var character = Enum.Parse<SaveData.OverworldCharacter>(conditionText.Split('-')[1]);
            Debug.Log(SaveData.GetCharacterStatus(character).ToString("g"));
            return () =>
            {
                return SaveData.GetCharacterStatus(character) == SaveData.OverworldCharacterStatus.InFlock;
            };
        }
        if (conditionText.Contains("CharacterBuildingDestroyed"))
        {
            return () =>
            {
                return SaveData.GetCharacterStatus(Enum.Parse<SaveData.OverworldCharacter>(conditionText.Split('-')[1])) == SaveData.OverworldCharacterStatus.BuildingDestroyed;
            };
        }
        if (conditionText.Contains("TrainingCentreLevelTooLow"))
        {
            return () =>
            {
                // The underlying integer of the parsed enum value is used as the threshold, and
                // the test is true while the training centre's shop level is at or below it. For
                // example, a value of 4 makes this true at shop levels 0 to 4.
                var shopLevel = FlockBuildingDataFinder.instance.FindShopLevel(FlockBuildingDataFinder.Shop.TrainingCenter);
                var characterLevelRequirement = (int)Enum.Parse<SaveData.OverworldCharacter>(conditionText.Split('-')[1]);
                return shopLevel <= characterLevelRequirement;
            };
        }
        if (conditionText.Contains("HasRecruitedRaceDuck"))
        {
            return () =>
            {
                var duckId = conditionText.Split('-')[1].ToInt();
                return SaveData.HasRecruitedDuck(duckId);
            };
        }
        if (conditionText.Contains("MainDuckIsCrystalDuck"))
        {
            return () =>
            {
                return SaveData.profile.mainDuck.appearance.crystalPupils;
            };
        }
        if (conditionText.Contains("HasWonTournament"))
        {
            return () =>
            {
                var area = Enum.Parse<WorldMap.Area>(conditionText.Split('-')[1]);
                return SaveData.GetOverworldArea(area).beatenTournamentChampion;
            };
        }
        if (conditionText.Contains("HasSolidifiedLavaStream"))
        {
            return () =>
            {
                return SaveData.profile.hasSolidifiedLavaStream;
            };
        }
        // HasAlmostCompletedCookingTutorial does not contain this keyword, so the order of these
        // two cases does not change which one matches.
        if (conditionText.Contains("HasCompletedCookingTutorial"))
        {
            return () =>
            {
                return SaveData.profile.cookingTutorialComplete;
            };
        }
        if (conditionText.Contains("HasAlmostCompletedCookingTutorial"))
        {
            return () =>
            {
                return SaveData.profile.cookingTutorialAlmostComplete;
            };
        }


        print($"DIALOGUE ERROR: no condition found for '{conditionText}'");
        return null;
    }

    /// <summary>
    /// Builds the instruction list for a whole script. The text is split on '\n' and each row on
    /// '|', and field 0 must be a Dialogue.MethodName name or Enum.Parse throws. Instructions come
    /// out in file order. A row whose method has no branch below adds nothing.
    /// </summary>
    public static List<Dialogue.Instruction> ConvertToInstructions(TextAsset textAsset)
    {
        string[] csv = textAsset.text.Split('\n');
        var instructions = new List<Dialogue.Instruction>();
        foreach (var row in csv)
        {
            string[] methodSplit = row.Split('|');
            string MethodName = methodSplit[0];
            // This instruction object is only added for Show. Every other method builds and adds
            // a fresh instruction.
            Dialogue.Instruction instruction = new() {methodName = Enum.Parse<Dialogue.MethodName>(MethodName)};
            // Enum arguments are stored as their underlying int in value, so "SetTextStyle|X"
            // stores (int)TextStyle.X. The branches are separate ifs, but only one can match a
            // given method name.
            if (instruction.methodName == Dialogue.MethodName.SetTextStyleSingle)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.SetTextStyleSingle,
                    value = (int) Enum.Parse<Dialogue.TextStyle>(methodSplit[1])
                });
            }
            if (instruction.methodName == Dialogue.MethodName.SetTextStyle)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.SetTextStyle,
                    value = (int) Enum.Parse<Dialogue.TextStyle>(methodSplit[1])
                });
            }

            if (instruction.methodName == Dialogue.MethodName.SetMoodSingle)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.SetMoodSingle,
                    value = (int) Enum.Parse<OverworldNpc.OverworldNpcMood>(methodSplit[1])
                });
            }
            if (instruction.methodName == Dialogue.MethodName.SetMood)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.SetMood,
                    value = (int) Enum.Parse<OverworldNpc.OverworldNpcMood>(methodSplit[1])
                });
            }
            if (instruction.methodName == Dialogue.MethodName.GiveSpecialItem)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.GiveSpecialItem,
                    value = methodSplit[1].ToInt()
                });
            }
            if (instruction.methodName == Dialogue.MethodName.PlayExpressionAnimation)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.PlayExpressionAnimation,
                    value = (int) Enum.Parse<OverworldNpcDuck.Expression>(methodSplit[1])
                });
            }
            if (instruction.methodName == Dialogue.MethodName.IncrementNpcDialogueId)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.IncrementNpcDialogueId
                });
            }
            // The fields are: 1 the message, 2 a CinematicAnimation name, 3 and 4 two positions
            // written as x:y:z, and 5 an optional animation time that defaults to 1. For example,
            // "Cinematic|Hi|A|0:1.5:-2|4:1.5:-2|2.5" gives (0,1.5,-2), (4,1.5,-2) and a time of
            // 2.5. Floats are parsed with the invariant culture, so '.' is the decimal point on
            // every locale. Each Cinematic row makes exactly one AddCinematicCameraInstruction
            // call, and rows with fewer than five fields use the parameterless overload. The
            // returned instruction keeps only the message.
            if (instruction.methodName == Dialogue.MethodName.Cinematic)
            {
                if (methodSplit.Length < 5)
                {
                    OverworldNpcManager.instance.AddCinematicCameraInstruction();
                }
                else
                {
                    var animation = Enum.Parse<Dialogue.CinematicAnimation>(methodSplit[2]);
                    var position0 = methodSplit[3].Split(':');
                    var position0Vector3 = new Vector3(float.Parse(position0[0], CultureInfo.InvariantCulture),
                        float.Parse(position0[1], CultureInfo.InvariantCulture),
                        float.Parse(position0[2], CultureInfo.InvariantCulture));
                    var position1 = methodSplit[4].Split(':');
                    var position1Vector3 = new Vector3(float.Parse(position1[0], CultureInfo.InvariantCulture),
                        float.Parse(position1[1], CultureInfo.InvariantCulture),
                        float.Parse(position1[2], CultureInfo.InvariantCulture));
                    var animationTime = 1f;
                    if (methodSplit.Length >= 6)
                    {
                        animationTime = float.Parse(methodSplit[5], CultureInfo.InvariantCulture);
                    }

                    OverworldNpcManager.instance.AddCinematicCameraInstruction(animation, position0Vector3,
                        position1Vector3, animationTime);
                }

                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.Cinematic,
                    message = methodSplit[1]
                });
            }
            if (instruction.methodName == Dialogue.MethodName.Skip)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.Skip,
                    value = methodSplit[1].ToInt()
                });
            }
            if (instruction.methodName == Dialogue.MethodName.Goto)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.Goto,
                    value = methodSplit[1].ToInt()
                });
            }
            
            // Field 1 holds the value and field 2 the condition text. The predicate is built now
            // but evaluated later, and it is null when the text matches no condition case.
            if (instruction.methodName == Dialogue.MethodName.SkipIf)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.SkipIf,
                    value = methodSplit[1].ToInt(),
                    condition = ConvertToCondition(methodSplit[2])
                });
            }
            
            if (instruction.methodName == Dialogue.MethodName.GotoIf)
            {
                instructions.Add(new Dialogue.Instruction
                {
                    methodName = Dialogue.MethodName.GotoIf,
                    value = methodSplit[1].ToInt(),
                    condition = ConvertToCondition(methodSplit[2])
                });
            }
            
            // The layout is "Show|message|options|actions". Options are separated by ':', and so
            // are actions, in the same order.
            if (instruction.methodName == Dialogue.MethodName.Show)
            {
                instruction.message = methodSplit[1];
                // A row with only a message gets the single option "...", so the options list
                // always has at least one entry.
                if (methodSplit.Length > 2)
                {
                    string options = methodSplit[2];
                    if (!options.Contains(":"))
                    {
                        instruction.options = new List<string> {options};
                    }
                    else
                    {
                        instruction.options = options.Split(':').ToList();
                    }
                }
                else
                {
                    instruction.options = new List<string> {"..."};
                }

                if (methodSplit.Length > 3)
                {
                    string actionsText = methodSplit[3];
                    if (!actionsText.Contains(":"))
                    {
                        instruction.actions = new List<Action> {ConvertToAction(actionsText)};
                        // moveActionIds records the index of each action whose text contains Move,
                        // Goto or Scene; "MoveBack-1" counts because it contains Move. For
                        // example, "Scene-X:null" gives actions [scene change, null] and
                        // moveActionIds [0]. Because the match is by substring, it also applies to
                        // chained "&&" text.
                        if (actionsText.Contains("Move") || actionsText.Contains("Goto") || actionsText.Contains("Scene"))
                        {
                            instruction.moveActionIds.Add(0);
                        }
                    }
                    else
                    {
                        // Each action takes the same index as its option. This branch appends to
                        // the actions and moveActionIds lists that the new Instruction must
                        // already hold. The single-action branch above instead replaces actions
                        // with a new list.
                        string[] actions = actionsText.Split(':');
                        for (int j = 0; j < actions.Length; j++)
                        {
                            string action = actions[j];
                            instruction.actions.Add(ConvertToAction(action));
                            if (action.Contains("Move") || action.Contains("Goto") || action.Contains("Scene"))
                            {
                                instruction.moveActionIds.Add(j);
                            }
                        }
                    }
                }

                instructions.Add(instruction);
            }
        }

        return instructions;
    }
    #endregion
}
