/*
 * Picks display names for ducks at random from a fixed list, with a variant that keeps rerolling
 * until the result differs from a given name.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Duck_Systems {
    public static class DuckNameGenerator {
        /// <summary>
        /// Fixed pool that every pick draws from; each entry has the same 1-in-Length chance, so
        /// adding or removing a name shifts the odds for all the others equally.
        /// </summary>
        private static readonly string[] duckNames = {
            "Flappy",
            "Floppy",
            "Flippy",
            "Flap-Flap",
            "Flip-Flop",
            "Ruffles",
            "Beaky",
            "Peckerino",
            "Goosey",
            "Gander",
            "Gully",
            "Mr. Duck",
            "Miss Duck",
            "Mallard",
            "Dory",
            "Quacky",
            "Quacksy",
            "Paddles",
            "Puddles",
            "Donald",
            "Gronald",
            "Daffy",
            "Waddles",
            "Fluffy",
            "Floofy",
            "Augoosetus",
            "Shelley",
            "Wiggles",
            "Feathers",
            "Dunk",
            "Drake",
            "Nibbles",
            "Webby",
            "Swoop",
            "Quiver",
            "Bubbles",
            "Splash",
            "Ripples",
            "Figgy",
            "Honk",
            "Niblet",
            "Ziggy",
            "Puddle",
            "Harmony",
            "Whistle",
            "Giggles",
            "Pippin",
            "Breezy",
            "Gusto",
            "Chirp",
            "Twisty",
            "Ripple",
            "Paddler",
            "Scooter",
            "Waddler",
            "Happi",
            "Zippy",
            "Squiggly",
            "Bobbles",
            "Squirt",
            "Rumba",
            "Zest",
            "Sparkle",
            "Binky",
            "Muffin",
            "Giggler",
            "Twirly",
            "Ruffle",
            "Waver",
            "Glitter",
            "Blip",
            "Tango",
            "Squeaky",
            "Flitter",
            "Zipper",
            "Wobble",
            "Bouncer",
            "Waverly",
            "Chuckles",
            "Jiggly",
            "Splasher",
            "Peppy",
            "Rumbles",
            "Skipper",
            "Babbles",
            "Sunny",
            "Snuggles"
        };

        /// <summary>
        /// The integer overload of Random.Range excludes its maximum, so the index always falls
        /// between 0 and Length - 1.
        /// </summary>
        public static string GetRandomDuckName() {
            return duckNames[Random.Range(0, duckNames.Length)];
        }

        /// <summary>
        /// Rerolls until the pick differs from oldName. If oldName is not in the pool, including
        /// null, the first roll already differs and is returned. If it is in the pool, each roll
        /// ends the loop with chance (Length - 1)/Length, so only a few rolls are usually needed.
        /// </summary>
        public static string GetRandomDuckNameDifferentFrom(string oldName) {
            // Starting equal to oldName forces the loop to roll at least once.
            var newName = oldName;
            while (newName == oldName)
                newName = GetRandomDuckName();
            return newName;
        }
    }
}
