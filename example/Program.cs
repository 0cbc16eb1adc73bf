// The host's part, as Unity plays it for the start scene: one GameObject with MMO.UMain, then
// frames until the game quits.
using System.Threading;
using UnityEngine;

new GameObject("UMain").AddComponent<MMO.UMain>();
while (Application.RunFrame())
{
    Thread.Sleep(16);
}
