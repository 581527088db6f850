/*
 * Spawns a fan corridor. Start places a start block, then SpawnMiddleBlocks chains one middle
 * block per game difficulty level after it and gives every Blow in each block a randomized speed.
 * When the chain ends, the last block's end connector becomes exitConnector and the caller's
 * doAfter runs. Start must have run first, because the chain begins from startBlock and reads
 * runningBeginner.
 */
using System;
using System.Collections;
using Sirenix.Utilities;
using Unity.Mathematics;
using UnityEngine;

public class FanObstacle : RunningObstacle
{
    [Space(10)]
    public float fanSpeed;
    public float gameSpeedIncrease;
    public Vector2 fanSpeedRandomRange;

    [Space(10)]
	public GameObject startBlockPrefab;
    public GameObject middleBlockPrefab;

    GameObject startBlock;
    GameObject[] middleBlocks;

    RunningBeginner runningBeginner;

    void Start()
    {
        startBlock = Instantiate(startBlockPrefab, gameObject.transform.position, quaternion.identity, gameObject.transform);
        runningBeginner = TrainingGame.instance as RunningBeginner;
    }
		

    public override IEnumerator SpawnMiddleBlocks(Action doAfter)
    {
        // The outer coroutine finishes after one frame; completion is signalled only through this
        // callback.
        StartCoroutine(SpawnMiddleBlocks(runningBeginner.gameDifficulty, (value) => {
            exitConnector = value.GetComponent<RunningBlock>().endConnector;
            doAfter();
        }));
        yield return null;
    }

		

    private IEnumerator SpawnMiddleBlocks(int numberOfBlocks, Action<GameObject> middleBlock)
	{
		GameObject currentBlock = null;
		GameObject previousBlock = startBlock;

		for (int i = 0; i < numberOfBlocks; i++)
        {
			currentBlock = Instantiate(middleBlockPrefab, GetSpawnPosition(previousBlock, middleBlockPrefab), quaternion.identity, gameObject.transform);
            yield return null;

			// Example: fanSpeed 5, gameDifficulty 3 and gameSpeedIncrease 1 give 7; a range of
			// (-1, 1) then yields speeds between 6 and 8.
			var increasedSpeed = fanSpeed + (runningBeginner.gameDifficulty - 1) * gameSpeedIncrease;

            currentBlock.GetComponentsInChildren<Blow>().ForEach(blow => 
			{
				blow.blowSpeed = UnityEngine.Random.Range(increasedSpeed + fanSpeedRandomRange.x, increasedSpeed + fanSpeedRandomRange.y);
            });

            previousBlock = currentBlock;

			yield return null;
		}
		middleBlock(currentBlock);
		yield return null;
	}
}
