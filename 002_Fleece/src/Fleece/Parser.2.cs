/*
 * Declares a game-state enumeration and an interface that requires a ValidateJumper method.
 */
using UnityEditor;
using UnityEngine;

public enum gameState
{
    MainMenu,
    Options,
    Overmap,
    Scene,
    NewGame,
    LoadSlots,
    BookMark,
    Credits
}

namespace Fleece
{
    public interface IJumperValidateable
    {
        void ValidateJumper();
    }
}
