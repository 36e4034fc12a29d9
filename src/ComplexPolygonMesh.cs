using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Polygon mesh read from OBJ text that keeps faces of any vertex count.
/// </summary>
public class ComplexPolygonMesh
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<List<short>> faces = new List<List<short>>(); //each face list can contain any number of vertices. 3 = tri, 4 = quad, 5+ = ngon. Indices used are u16, so no face can have any vertex with an index >= 2^16

    public void loadFromObjString(string objString)
    {
        var split = objString.Split('\n');
        foreach(var line in split)
        {
            //NOTE: OBJ indices start at 1, all of the indices in List<List<short>> faces are stored minus 1, so beware!
            if(line.StartsWith("v "))
            {
                // Only lines starting with "v " become vertices, so "vn" and "vt" lines are
                // ignored; parts 1 to 3 are x, y and z.
                var parts = line.Split(' ');
                vertices.Add(new Vector3(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture)));
            }
            else if(line.StartsWith('f'))
            {
                var newFace = new List<short>();
                faces.Add(newFace);
                // For "f 1/2/3 4/5/6" only the position index before each first slash is kept,
                // stored minus one.
                var parts = line.Split(' ');
                for(int i = 1; i < parts.Length; i++)
                {
                    newFace.Add((short)(int.Parse(parts[i].Split('/')[0]) - 1));
                }
            }
        }

        //I dunno why I need to do this, but I do, or else inside out
        for(int i = 0; i < vertices.Count; i++)
        {
            var v = vertices[i];
            v.z = -v.z;
            vertices[i] = v;
        }
    }
}
