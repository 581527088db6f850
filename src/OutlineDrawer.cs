/*
 * Immediate-mode Shapes drawer that, for each camera, opens a draw command with volumetric 3D
 * lines, thickness in metres and this transform's matrix. It then walks the registered outlines,
 * skipping destroyed or inactive ones.
 */
using System;
using System.Collections.Generic;
using Shapes;
using UnityEngine;

[Obsolete]
public class OutlineDrawer : ImmediateModeShapeDrawer
{
	public static OutlineDrawer instance;

	public List<DrawOutlines> drawOutlines = new List<DrawOutlines>();


	public override void DrawShapes(Camera cam)
	{
		using (Draw.Command(cam))
		{
			Draw.LineGeometry = LineGeometry.Volumetric3D;
			Draw.ThicknessSpace = ThicknessSpace.Meters;

			Draw.Matrix = transform.localToWorldMatrix;
			foreach (DrawOutlines outline in drawOutlines)
			{
				if (!outline || !outline.gameObject.activeInHierarchy)
					continue;
				// Outline thickness is scaled by 0.01, so 5 becomes 0.05 metres.
				Draw.Thickness = outline.thickness * 0.01f;
			}
		}
	}
}
