/*
 * Reads an OBJ text file into a Unity Mesh with positions, UVs and triangle indices, and returns
 * null if reading or parsing fails. The file's lines are held in the static lines field, so Count
 * can size each array before the parsing passes fill it.
 */
using System;
using System.Globalization;
using System.IO;

using UnityEngine;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

public class Importer
{
	// All lines in file
	private static string[] lines = null;

	public static Mesh ImportObj(string filePath)
	{
		try
		{
			lines = File.ReadAllLines(filePath);
			
			// Init arrays
			var verts = new Vector3[Count("v ")];
			var uvs = new Vector2[Count("vt ")];
			var indices = new int[Count("f ")*3];
			
			// Parse vertex data
			int n = 0;
			foreach (var line in lines) 
			{
				if (line.StartsWith("v ")) 
				{
					var parts = line.Split(' ');
					// Each vertex x is shifted by -17, so "v 20 1 2" gives (3, 1, 2). Invariant
					// culture makes a dot the decimal mark.
					verts[n++] = new Vector3 (float.Parse (parts[1], CultureInfo.InvariantCulture) - (17), float.Parse (parts[2], CultureInfo.InvariantCulture), float.Parse (parts[3], CultureInfo.InvariantCulture));
				}
			}
			
			// Parse UV data (Assume same N as vertex)
			n=0;
			foreach (var line in lines) 
			{
				if (line.StartsWith("vt ")) 
				{
					var parts = line.Split(' ');
					uvs[n++] = new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
				}
			}

			// Parse index data
			n=0;
			foreach (var line in lines) 
			{
				if (line.StartsWith("f ")) 
				{
					var parts = line.Split(' ');
					// Only the first three corners of each face line are read. Each corner takes
					// the index before '/' and converts it from 1-based to 0-based, so "f 4/1 5/2
					// 6/3" gives 3, 4, 5.
					indices[n++] =  int.Parse(parts[1].Split('/')[0]) - 1;
					indices[n++] =  int.Parse(parts[2].Split('/')[0]) - 1;
					indices[n++] =  int.Parse(parts[3].Split('/')[0]) - 1;
				}
			}
			
			// Don't need this anymore
			lines = null;
			
			// Create mesh using information
			var mesh = new Mesh();
			mesh.vertices = verts;
			mesh.uv = uvs;
			mesh.triangles = indices;
			
			return mesh;
		}
		catch
		{
			// Any exception, such as a missing file, a bad number or an index out of range, yields
			// null.
			return null;
		}
	}
	
	// Util function for counting stuff
	private static int Count(string start)
	{
		int num = 0;
		
		foreach (var line in lines) 
			if (line.StartsWith(start)) 
				num++;
		
		return num;
	}
}
