/*
 * Builds 3D line segments under this object from a text list of point pairs, either all at once in
 * Start or, when spawnOnVisible is set, one per frame once the object first becomes visible.
 * CreateLines and CreateLinesOverTime parse the text the same way and pass each endpoint through
 * GetPosition, which mirrors, reorders and scales axes. When a MeshRenderer sits on the same
 * object, the "Lines" container is shown and hidden with that renderer's visibility. OnDrawGizmos
 * draws the same segments in the editor without creating objects.
 */
using UnityEngine;
using System;
using Mivoza;
using Shapes;
using System.Collections;


public class DrawOutlines : MonoBehaviour
{
	public bool spawnOnVisible;
	public bool showPreviewInSceneView;
	public float thickness = 5;
	public float scale = 1;
	public Color color = Color.black;
	public bool flipX = true;
	public bool flipY = true;
	public bool flipZ;
	public Axis swizzleX;
	public Axis swizzleY = Axis.Z;
	public Axis swizzleZ = Axis.Y;
	/// <summary>
	/// Segments are separated by '|' and each holds two points "x,y,z x,y,z" split by one space;
	/// empty segments, such as after a trailing '|', are skipped.
	/// </summary>
	[TextArea]
    public string positionsString;
	bool cullingEnabled;
	bool isCreated;
	GameObject lineContainer;
	

	public void PastePositionsString() 
	{
	
	}
	
	void Start ()
	{
		if (!spawnOnVisible)
			CreateLines();
	}
	
	void OnBecameVisible()
	{
		if (!enabled) return;
		// isCreated is set first inside the coroutine, so later visibility events start no second
		// one, and cullingEnabled stays false until it ends, so a half-built container is not
		// toggled.
		if (spawnOnVisible && !isCreated)
			StartCoroutine(CreateLinesOverTime());
		if (!cullingEnabled) return;
		lineContainer.Activate();
	}
	
	void OnBecameInvisible()
	{
		if (!cullingEnabled) return;
		lineContainer.Deactivate();
	}

	void CreateLines()
	{
		isCreated = true;
		lineContainer = new GameObject("Lines");
		lineContainer.transform.parent = transform;
		lineContainer.transform.localPosition = Vector3.zero;
		lineContainer.transform.localScale = Vector3.one;
		lineContainer.transform.localEulerAngles = Vector3.zero;
		
		var split = positionsString.Split('|');
		for (int i = 0; i < split.Length; i++)
		{
			var line = split[i];
			if (line.Length < 1) continue;
			
			
			var g = new GameObject("Line");
			g.transform.parent = lineContainer.transform;
			g.transform.localPosition = Vector3.zero;
			g.transform.localScale = Vector3.one;
			g.transform.localEulerAngles = Vector3.zero;
			g.layer = LayerMask.NameToLayer("ShadowIgnore");
			
			var split2 = line.Split(' ');
			var pos1String = split2[0];
			var pos2String = split2[1];
			var pos1 = GetPosition(pos1String);
			var pos2 = GetPosition(pos2String);
			
			var l = g.AddComponent<Line>();
			l.Start = pos1;
			l.End = pos2;
			// Thickness is scaled by 0.01, so the default 5 gives 0.05.
			l.Thickness = thickness * 0.01f;
			l.Color = color;
			l.Geometry = LineGeometry.Volumetric3D;
		}
		
		// Culling is on only with a MeshRenderer here, and the container starts out matching that
		// renderer's current visibility.
		cullingEnabled = GetComponent<MeshRenderer>() != null;
		if (cullingEnabled)
			lineContainer.SetActive(GetComponent<MeshRenderer>().isVisible);
	}
	
	public IEnumerator CreateLinesOverTime()
	{
		isCreated = true;
		lineContainer = new GameObject("Lines");
		lineContainer.transform.parent = transform;
		lineContainer.transform.localPosition = Vector3.zero;
		lineContainer.transform.localScale = Vector3.one;
		lineContainer.transform.localEulerAngles = Vector3.zero;
		
		var split = positionsString.Split('|');
		for (int i = 0; i < split.Length; i++)
		{
			var line = split[i];
			if (line.Length < 1) continue;
			
			
			var g = new GameObject("Line");
			g.transform.parent = lineContainer.transform;
			g.transform.localPosition = Vector3.zero;
			g.transform.localScale = Vector3.one;
			g.transform.localEulerAngles = Vector3.zero;
			g.layer = LayerMask.NameToLayer("ShadowIgnore");
			
			var split2 = line.Split(' ');
			var pos1String = split2[0];
			var pos2String = split2[1];
			var pos1 = GetPosition(pos1String);
			var pos2 = GetPosition(pos2String);
			
			var l = g.AddComponent<Line>();
			l.Start = pos1;
			l.End = pos2;
			l.Thickness = thickness * 0.01f;
			l.Color = color;
			l.Geometry = LineGeometry.Volumetric3D;
			// One frame passes after each line, so creation takes as many frames as there are
			// segments.
			yield return null;
		}
		
		cullingEnabled = GetComponent<MeshRenderer>() != null;
		if (cullingEnabled)
			lineContainer.SetActive(GetComponent<MeshRenderer>().isVisible);
	}
	
	/// <summary>
	/// Negates the flagged axes, then picks each output component from the flipped values by axis
	/// index and scales. With defaults, "1,2,3" becomes (-1,-2,3), then X from x, Y from z, Z from
	/// y gives (-1,3,-2) times scale.
	/// </summary>
	Vector3 GetPosition(string positionString)
	{
		var split = positionString.Split(',');
		var pos = new Vector3(split[0].ToFloat(), split[1].ToFloat(), split[2].ToFloat());

		if (flipX) pos.x = -pos.x;
		if (flipY) pos.y = -pos.y;
		if (flipZ) pos.z = -pos.z;
		float[] outPos = new float[] {pos.x, pos.y, pos.z};
		return new Vector3(outPos[(int)swizzleX], outPos[(int)swizzleY], outPos[(int)swizzleZ]) * scale;
	}
	
	public enum Axis
	{
		X = 0,
		Y = 1,
		Z = 2
	}
	
	void OnDrawGizmos()
	{
		if (!showPreviewInSceneView) return;
		Draw.LineGeometry = LineGeometry.Volumetric3D;
        Draw.ThicknessSpace = ThicknessSpace.Meters;
        Draw.Thickness = thickness * 0.01f;  
        // The local-to-world matrix makes the preview match lines parented under this object.
        Draw.Matrix = transform.localToWorldMatrix;
        
        // Strings shorter than 20 characters draw nothing.
        if (positionsString.Length < 20) return;
        var split = positionsString.Split('|');
		for (int i = 0; i < split.Length; i++)
		{
			var line = split[i];
			if (line.Length < 1) continue;
			var split2 = line.Split(' ');
			var pos1String = split2[0];
			var pos2String = split2[1];
			var pos1 = GetPosition(pos1String);
			var pos2 = GetPosition(pos2String);
			
			Draw.Line(pos1, pos2, color);
		}
	}
}
