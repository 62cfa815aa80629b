/*
 * Serializable state of one game piece: its track index, number, seat, type and move path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PIN
{
    public int pinIndex;
    public int pinNumber;
    public int seatIndex;
    public UserType pinType;
    public List<RectTransform> movePath;

    public PIN()
    {
        // An index of -1 means the piece has no track position yet.
        pinIndex = -1;
    }

    public bool isPinSafe
    {
        get
        {
            // The safe squares are the eight listed indices plus any index above 50, so -1 is not
            // safe.
            return (pinIndex == 0 || pinIndex == 8 || pinIndex == 13
                || pinIndex == 21 || pinIndex == 26 || pinIndex == 34
                || pinIndex == 39 || pinIndex == 47 || pinIndex > 50);
        }
    }
}
