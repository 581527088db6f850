/*
 * A stage with no middle blocks: SpawnMiddleBlocks calls doAfter straight away, then yields once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartObstacle : RunningObstacle {
    public override IEnumerator SpawnMiddleBlocks(System.Action doAfter) {
        doAfter();
        yield return null;
    }
}
