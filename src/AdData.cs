/*
 * Holds the state of one ad: ready, visible and closed flags, a result callback, and the last
 * result, which starts as Failed.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using DeadMosquito.AndroidGoodies;
using System;

class AdData
{
    public bool isReady, didClose, isVisible;
    public Action<ShowResult> callback;
    public ShowResult result;
    public AdData()
    {
        isReady = false;
        isVisible = false;
        didClose = false;
        callback = null;
        result = ShowResult.Failed;
    }
}
