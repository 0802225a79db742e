using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Draws a filled ellipse sliced into wedges, one per datum, sized to the rect.
/// </summary>
public class PieChart : MaskableGraphic {

	[SerializeField]
	protected ChartDatum[] m_data;
	public virtual ChartDatum[] data {
		get {
			return m_data;
		}
		set {
			m_data = value;
			SetVerticesDirty ();
		}
	}


	protected override void OnFillVBO (List<UIVertex> vbo){
		DrawChart (vbo);
	}

	bool IsValidData(){
		if (data == null || data.Length==0)
			return false;
		return true;
	}

	void DrawChart(List<UIVertex> vbo){

		if (!IsValidData())
			return;

		vbo.Clear ();

		Vector3 center = Vector3.zero;
		Vector2 size = new Vector2 (rectTransform.rect.width/2,rectTransform.rect.height/2);

		// Slices start at the bottom of the circle and run clockwise, since each end angle is
		// smaller than its start.
		float startAngle = 270f*Mathf.Deg2Rad;

		for (int i=0;i<data.Length;i++) {

			var d = data [i];
			// Percent is on a 0 to 100 scale; a datum at 25 takes a quarter turn, from 270° down
			// to 180°.
			float endAngle = startAngle - (Mathf.PI*2f)*(d.percent/100);

			DrawArc (vbo,center,size,startAngle,endAngle,d.color);

			startAngle = endAngle;
		}
	}

	void DrawArc(List<UIVertex> vbo,Vector3 center,Vector2 size ,float startAngle,float endAngle,Color color){

		// Each part spans 3.6°, so a full circle is split into 100 parts.
		float ang = 3.6f*Mathf.Deg2Rad; // precompute so we do division only once

		// determine how many parts we need
		int parts = (int)((startAngle - endAngle) / ang);
		float angle = startAngle;
		// Each part is split into two half steps; the fan vertices advance by this amount twice
		// per loop.
		float inc = -(startAngle - endAngle) / (2*parts);

		UIVertex vert = UIVertex.simpleVert;

		// Each iteration adds four vertices: the center and three points on the rim.
		for (int i = 0; i < parts; ++i)
		{
			// create triangle fan
			// triangle fans need a center
			vert.position = new Vector2(center.x, center.y);
			vert.color = color;

			vbo.Add(vert);
			// and two outlying points
			vert.position = new Vector2 (size.x * Mathf.Cos (angle), size.y * Mathf.Sin (angle));
			vert.color = color;
			vbo.Add(vert);

			// increment the angle
			angle += inc;

			// find new outlying point;
			vert.position = new Vector2( size.x * Mathf.Cos(angle), size.y * Mathf.Sin(angle));
			vert.color = color;
			vbo.Add(vert);

			// for precision, get the half of the angle 
			angle += inc;
			// for precision, get the last outlying point
			vert.position = new Vector2( size.x * Mathf.Cos(angle) ,size.y * Mathf.Sin(angle));
			vert.color = color;
			vbo.Add(vert);
		}
	}

	/// <summary>
	/// Returns the rect's min and max corners relative to its pivot; with pivot 0.5 and a 100 by 60
	/// rect this gives (-50, -30, 50, 30).
	/// </summary>
	Vector4 GetBounds()
	{
		Vector2 v0 = Vector2.zero;
		Vector2 v1 = Vector2.zero;
		v0.x = 0;
		v0.y = 0;
		v1.x = 1;
		v1.y = 1;
		// Move v0 and v1 to the correct corners by taking the rect's pivot into account.
		v0.x -= rectTransform.pivot.x;
		v0.y -= rectTransform.pivot.y;
		v1.x -= rectTransform.pivot.x;
		v1.y -= rectTransform.pivot.y;
		// Scale v0 and v1 by the rect's width/height to get the final position.
		v0.x *= rectTransform.rect.width;
		v0.y *= rectTransform.rect.height;
		v1.x *= rectTransform.rect.width;
		v1.y *= rectTransform.rect.height;
		// set min, max for returned size
		return new Vector4 (v0.x,v0.y,v1.x,v1.y); 
	}

	void DrawQuad(List<UIVertex> vbo)
	{
		Vector2 v0 = Vector2.zero;
		Vector2 v1 = Vector2.zero;
		v0.x = 0;
		v0.y = 0;
		v1.x = 1;
		v1.y = 1;
		// Move v0 and v1 to the correct corners by taking the rect's pivot into account.
		v0.x -= rectTransform.pivot.x;
		v0.y -= rectTransform.pivot.y;
		v1.x -= rectTransform.pivot.x;
		v1.y -= rectTransform.pivot.y;
		// Scale v0 and v1 by the rect's width/height to get the final position.
		v0.x *= rectTransform.rect.width;
		v0.y *= rectTransform.rect.height;
		v1.x *= rectTransform.rect.width;
		v1.y *= rectTransform.rect.height;
		vbo.Clear();

		// Finally fill in vert positions and uvs, taking 
		// the vertex color into account as well.
		UIVertex vert = UIVertex.simpleVert;
		vert.position = new Vector2(v0.x, v0.y);
		vert.color =color;
		vbo.Add(vert);

		vert.position = new Vector2(v0.x, v1.y);
		vert.color = color;
		vbo.Add(vert);

		vert.position = new Vector2(v1.x, v1.y);
		vert.color = color;
		vbo.Add(vert);

		vert.position = new Vector2(v1.x, v0.y);
		vert.color = color;
		vbo.Add(vert);
	}
}
