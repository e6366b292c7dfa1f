/*
 * Checks that ForgeDragonTribute.ShowShop runs a payout enumerator to its end before it calls the
 * given action, and that an exception from that action reaches the caller. It also checks that
 * ForgeTributeLayout.Place picks a spot clear of every occupied box. No frames are run: the
 * enumerators are drained by calling MoveNext directly, and placement is tried with seeded random
 * sizes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The day's settlement hand-over (ShowShop) and the tribute layout.
public class DragonTests
{
    [Fact]
    public void ShowShopFinishesThePayoutBeforeTheActionAndLetsItsExceptionThrough()
    {
        PlayerLoop.Reset();
        var dragon = new GameObject("Dragon").AddComponent<ForgeDragonTribute>();
        var order = new List<string>();
        // Payout yields twice, so "prepare" can come last only if ShowShop steps through every
        // part of Payout before it calls the action.
        IEnumerator Payout() { order.Add("pay 1"); yield return null; order.Add("pay 2"); yield return null; order.Add("paid"); }
        var show = dragon.ShowShop(() => order.Add("prepare"), Payout());
        while (show.MoveNext()) { }
        Assert.Equal(new[] { "pay 1", "pay 2", "paid", "prepare" }, order);

        var failing = dragon.ShowShop(() => throw new InvalidOperationException("payout pending"), Payout());
        // The throw has to surface from MoveNext on ShowShop's enumerator, and ShowShop must not
        // catch it.
        Assert.Throws<InvalidOperationException>(() => { while (failing.MoveNext()) { } });
    }

    [Fact]
    public void PlaceNeverOverlapsTheOccupiedBounds()
    {
        // The fixed seed 7 gives the same 40 sizes on every run, so a failure can be repeated.
        var random = new System.Random(7);
        var occupied = new List<Bounds> { new Bounds(new Vector3(0, 1, -.5f), new Vector3(.6f, .2f, .3f)) };
        for (int i = 0; i < 40; i++)
        {
            var size = new Vector3(.4f + (float)random.NextDouble(), .03f + .05f * (float)random.NextDouble(), .08f + .1f * (float)random.NextDouble());
            var spot = new Bounds(ForgeTributeLayout.Place(size, occupied), size);
            foreach (var other in occupied) Assert.False(spot.Intersects(other), $"blade {i} overlaps {other}");
            // Each placed blade joins the occupied list, so every later placement must also avoid
            // it.
            occupied.Add(spot);
        }
    }
}
