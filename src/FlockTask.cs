/*
 * Bundles a task's name, description, item reward and a bool-returning condition delegate.
 */
using System;

public class FlockTask
{
    public string name, description;

    public InventoryItem reward;

    public Func<bool> condition;
}
