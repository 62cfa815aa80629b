/*
 * Serializable data for one seat: user id, seat index, piece type and board paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TablePlayerInfo
{
    public string userID;
    public int seatIndex;
    public UserType pinType;

    public RectTransform[] startPath;
    public List<RectTransform> movePath;
    public int[] kukriPos;

    public TablePlayerInfo(UserType pinType)
    {
        this.pinType = pinType;
        movePath = new List<RectTransform>();
        // kukriPos holds four entries, each set to -1 at creation.
        kukriPos = new int[] { -1, -1, -1, -1 };
    }
}
