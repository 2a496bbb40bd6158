using System;
using UnityEngine;

// The start: boots the game into its Home screen on the engine stand-in, runs three seconds of
// frames and prints what a player would see there.
Boot.Game();
Host.Seconds(3);
Console.WriteLine(Boot.Describe());
