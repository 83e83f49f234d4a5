/*
 * Delegate signatures for gate events involving a player, plus one for both players being in the
 * gate.
 */
using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics.Level
{
    public delegate void OnPlayerEntersGate(Gate gate, PlayerControl player);

    public delegate void OnSameColoredPlayerInGate(Gate gate, PlayerControl player);

    public delegate void OnPlayerLeavesGate(Gate gate, PlayerControl player);

    public delegate void OnBothInGate(Gate gate);
}
