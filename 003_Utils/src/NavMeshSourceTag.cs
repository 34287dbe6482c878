using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using System.Linq;

// configures in editor so when user builds mesh, those marked objects will be included (even before world object bas been spawned)
[DefaultExecutionOrder(-200)] // allow before NavEnviroment Build
public class NavMeshSourceTag : MonoBehaviour {
    /// <summary>
    /// Shared by all tagged objects. They hold only enabled objects, because OnEnable adds and
    /// OnDisable removes.
    /// </summary>
    public static List<MeshFilter> m_Meshes = new List<MeshFilter>();
    public static List<Terrain> m_Terrains = new List<Terrain>();

    void OnEnable()
    // on scene start, when items spawn, these mesh names added automatically into the navmesh
    {
        // from mf
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf != null) m_Meshes.Add(mf);

        // from terrain
        Terrain terrain = GetComponent<Terrain>();
        if (terrain != null) m_Terrains.Add(terrain);
    }
    void OnDisable()
    {
        // same
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf != null) m_Meshes.Remove(mf);

        // from terrain
        Terrain terrain = GetComponent<Terrain>();
        if (terrain != null) m_Terrains.Remove(terrain);
    }

    // add to build, since Build gets it @ target
    public static void Collect(ref List<NavMeshBuildSource> sources)
    {
        // Any sources already in the caller's list are discarded.
        sources.Clear();

        for (int i = 0; i < m_Meshes.Count; ++i)
        {
            var mf = m_Meshes[i];
            // Destroyed components compare equal to null in Unity and are skipped.
            if (mf == null) continue;

            var m = mf.sharedMesh;
            if (m == null) continue;

            var s = new NavMeshBuildSource();
            s.shape = NavMeshBuildSourceShape.Mesh;
            s.sourceObject = m;
            // The full matrix bakes the mesh's position, rotation and scale.
            s.transform = mf.transform.localToWorldMatrix; // awkward name, but its a source transform indeed
            // Area 0 is Unity's built-in Walkable area.
            s.area = 0;
            sources.Add(s);
        }

        for (int i = 0; i < m_Terrains.Count; ++i)
        {
            var terrain = m_Terrains[i];
            if (terrain == null) continue;

            var s = new NavMeshBuildSource();
            s.shape = NavMeshBuildSourceShape.Terrain;
            s.sourceObject = terrain.terrainData;
            // Terrain is placed by position only, with rotation and scale left as identity.
            s.transform = Matrix4x4.TRS(terrain.transform.position, Quaternion.identity, Vector3.one);
            s.area = 0;
            sources.Add(s);
        }
    }
}
