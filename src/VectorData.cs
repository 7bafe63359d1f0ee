/*
 * Holds per-vertex simulation state: fixed, flipped, bubble and torn flags, a velocity, and a list
 * of Constraint entries. Each Constraint carries an i, a rest distance, a strength and an active
 * flag, which starts true.
 */
using System.Collections.Generic;
using UnityEngine;

public class Constraint
{
    public int i;
    public float restDistance;
    public float strength;
    public bool isActive = true;

    public Constraint(int i, float restDistance, float strength)
    {
        this.i = i;
        this.restDistance = restDistance;
        this.strength = strength;
    }
}

public class VectorData
{
    public bool isPermanentlyFixed;
    public bool isCurrentlyFixed;
    public bool isLastFixed;
    public bool isFlipped;
    public bool isBubble;
    public List<int> childBubbles;
    public bool isTorn;
    public Vector3 velocity;
    public List<Constraint> constraints;

    /// <summary>
    /// Only the permanent flag and an empty constraint list are set here; childBubbles stays null
    /// until assigned elsewhere.
    /// </summary>
    public VectorData(bool isFixed)
    {
        isPermanentlyFixed = isFixed;
        constraints = new List<Constraint>();
    }

    public void AddConstraint(int i, float restDistance, float strength)
    {
        // Each call appends, so repeated identical calls store duplicate constraints.
        constraints.Add(new Constraint(i, restDistance, strength));
    }
}
