/*
 * Exception for a resource that cannot be loaded by name. throwIfEnabled throws it only while the
 * static isEnabled flag is true; otherwise it just logs the message as a warning.
 */
using System;
using UnityEngine;

public class MissingSlimeElementException : Exception
{
    public MissingSlimeElementException() { }

    public MissingSlimeElementException(string message) : base(message) { }

    public MissingSlimeElementException(string message, System.Exception inner) : base(message, inner) { }

    public static bool isEnabled = false;

    public static void throwIfEnabled(string message) {
        if (isEnabled) {
            throw new MissingSlimeElementException(message);
        } else {
            Debug.LogWarning(message);
        }
    }
}
