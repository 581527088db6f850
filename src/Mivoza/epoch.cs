/*
 * Reports the current Unix seconds, that value minus a fixed constant as an int, and whole days of
 * the latter.
 */
using System;

namespace Mivoza {
  public class Epoch {
    public static long secondsSince1980 => DateTimeOffset.Now.ToUnixTimeSeconds();
    public static int secondsSince2020 => (int) (secondsSince1980 - 1261440000);
    public static int daysSince2020 => secondsSince2020 / 86400;
  }
}
