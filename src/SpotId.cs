/*
 * Record holding only a spot id, as listed in the location spots response.
 */
using UnityEngine;

public class SpotId
{
    public int id;
}
