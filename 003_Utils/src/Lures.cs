/*
 * Serializable record of lure counts for one location, one count per kind. UpdateLures overwrites
 * every field, and because island and candy default to 0, a call that gives only three counts
 * zeroes them.
 */
using UnityEngine;

[System.Serializable]
public class Lures
{
    public string location;
    public int salmon;
    public int tuna;
    public int mackerel;
    public int island;
    public int candy;

    public Lures(string location)
    {
        this.location = location;
        salmon = 0;
        tuna = 0;
        mackerel = 0;
        island = 0;
        candy = 0;
    }

    public void UpdateLures(string location, int salmon, int tuna, int mackerel, int island = 0, int candy = 0)
    {
        this.location = location;
        this.salmon = salmon;
        this.tuna = tuna;
        this.mackerel = mackerel;
        this.island = island;
        this.candy = candy;
    }
}
