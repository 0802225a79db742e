using UnityEngine;

/// <summary>
/// One wedge of a pie chart: its share in percent (0 to 100) and its colour.
/// </summary>
[System.Serializable]
public class ChartDatum
{
	public float percent;
	public Color color;
}
