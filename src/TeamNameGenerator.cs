/*
 * Builds team names by joining a random word from each of two ten-word lists with a space, e.g.
 * "Lucky Racers", which gives 100 combinations. One static System.Random serves all calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class TeamNameGenerator
{
	static List<string> beginnings = new List<string>
	{
		"Quacking", "Speedy", "Waddling", "Fluffy", "Soaring", "Dazzling", "Golden", "Lucky",
		"Ribbon", "Thunder"
	};

	static List<string> ends = new List<string>
	{
		"Trio", "Adventurers", "Champions", "Drifters", "Racers", "Voyagers", "Warriors", "Sprinters",
		"Navigators", "Winners"
	};

	static System.Random random = new System.Random();

	public static string GenerateName()
	{
		// Next(Count) returns 0 to Count-1, so both indices stay valid if the lists change length.
		var beginningIndex = random.Next(beginnings.Count);
		var endIndex = random.Next(ends.Count);
		return beginnings[beginningIndex] + " " + ends[endIndex];
	}
}
