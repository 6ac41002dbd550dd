/*
 * The start: does the part of Unity's player that loads the scenes. It registers the scenes that
 * the game loads by name, starts with Intro and plays the lines typed on standard input.
 */
using System;
using UnityEngine;

Scenes.Register();
Engine.Start("Intro");
Engine.Run(Console.In);
