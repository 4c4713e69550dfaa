/*
 * Editor helpers that merge many renderers into one mesh object, optionally packing their main
 * textures into a single atlas. The grouping methods bucket objects by material or shader name,
 * producing lists that a caller can merge one at a time. CombineMeshFilters sizes its buffers,
 * bakes vertices and tangents into world space, offsets submesh-0 indices, remaps UVs into atlas
 * rects from GetCombinedTexture and lightmap UVs into the shared lightmap, and then deactivates
 * the sources.
 */
using UnityEditor;

using System.Collections.Generic;
using System;
using System.Linq;

public class MeshFilterUtils {


    //return a dictionary of [materialname->list<GameObject>]
    public static Dictionary<string, List<UnityEngine.GameObject>> GroupObjectsBasedOnMaterial(List<UnityEngine.GameObject> objectList) {
        Dictionary<string, List<UnityEngine.GameObject>> materialToObjectMapping = new Dictionary<string, List<UnityEngine.GameObject>>();

        //Group the object with their materials names:-
        for (int i = 0; i < objectList.Count; i++) {
            List<UnityEngine.GameObject> materialList;

            // Objects are keyed by material name, so distinct materials that share a name fall
            // into one list. Order within each list follows objectList.
            materialToObjectMapping.TryGetValue(objectList[i].renderer.material.name, out materialList);


            // TryGetValue leaves materialList null for a name not yet seen, and that is when the
            // empty list is created.
            if (materialList == null) {
                materialToObjectMapping.Add(objectList[i].renderer.material.name, new List<UnityEngine.GameObject>());

            }

            materialToObjectMapping[objectList[i].renderer.material.name].Add(objectList[i]);

        }

        return materialToObjectMapping;

    }



    //return a dictionary of [Shadername->list<GameObject>]
    public static Dictionary<string, List<UnityEngine.GameObject>> GroupObjectsBasedOnShader(List<UnityEngine.GameObject> objectList) {
        // Uses the same bucketing as the material grouping but keys on shader name, so objects
        // with different materials that share one shader end up in one list.
        Dictionary<string, List<UnityEngine.GameObject>> mapping = new Dictionary<string, List<UnityEngine.GameObject>>();

        //Group the object with their shader names:-
        for (int i = 0; i < objectList.Count; i++) {
            List<UnityEngine.GameObject> materialList;

            mapping.TryGetValue(objectList[i].renderer.material.shader.name, out materialList);


            if (materialList == null) {
                mapping.Add(objectList[i].renderer.material.shader.name, new List<UnityEngine.GameObject>());

            }

            mapping[objectList[i].renderer.material.shader.name].Add(objectList[i]);

        }

        return mapping;

    }

    public static UnityEngine.Texture2D GetCombinedTextureByName(string texturePropertyNameInShader, List<UnityEngine.GameObject> objectList) {

        UnityEngine.Texture2D atlas = new UnityEngine.Texture2D(1, 1, UnityEngine.TextureFormat.ARGB32, false);

        List<UnityEngine.Texture2D> output = new List<UnityEngine.Texture2D>();

        UnityEngine.Texture texture = objectList[0].renderer.material.GetTexture(texturePropertyNameInShader);
        if (texture != null) {
            //Add this texture if it's not null :-

            output.Add((UnityEngine.Texture2D)texture);
        }


        for (int i = 0; i < objectList.Count; i++) {


            // Textures are compared by reference, so one asset seen on several objects is added
            // only once. The property must hold a Texture2D for the cast to succeed.
            texture = objectList[i].renderer.material.GetTexture(texturePropertyNameInShader);

            if (texture != null) {
                //Add this texture if it's not null :-

                if (output.Contains((UnityEngine.Texture2D)texture) == false) {

                    output.Add((UnityEngine.Texture2D)texture);

                }
            }

        }

        return atlas;
    }



    /// <summary>
    /// Builds the list of distinct main textures, with the first object's texture first, and packs
    /// them into atlas with no padding and a maximum size of 1024. PackTextures returns rects in
    /// 0..1 UV space, in the same order as output, and CombineMeshFilters relies on that order to
    /// find each object's rect. objectList must not be empty.
    /// </summary>
    public static UnityEngine.Rect[] GetCombinedTexture(List<UnityEngine.GameObject> objectList, ref List<UnityEngine.Texture2D> output, ref UnityEngine.Texture2D atlas) {


        output.Add((UnityEngine.Texture2D)objectList[0].renderer.material.mainTexture);


        for (int i = 1; i < objectList.Count; i++) {

            UnityEngine.Texture2D texture = (UnityEngine.Texture2D)objectList[i].renderer.material.mainTexture;

            if (output.Contains(texture) == false) {

                //Add the unique texture, even if it is duplicated atm :-
                output.Add(texture);

            }

        }

        return atlas.PackTextures(output.ToArray(), 0, 1024);



    }



    /// <summary>
    /// Merges submesh 0 of each object into one new GameObject. The new object is named after the
    /// first object's material and lightMapIndex, and is parented under rootTransform when one is
    /// given. A MeshCollider is always added, but it receives a mesh only when addCollider is true.
    /// Every object in the list is set inactive afterwards, including objects without a mesh.
    /// </summary>
    public static UnityEngine.GameObject CombineMeshFilters(int lightMapIndex, List<UnityEngine.GameObject> objectList, bool addCollider, UnityEngine.Transform rootTransform = null, bool createAtlas = false) {


        UnityEngine.GameObject combinedGameObject = new UnityEngine.GameObject(string.Format("CombinedObject_{0}_{1}", objectList[0].renderer.material.name, lightMapIndex));

        UnityEngine.MeshFilter combinedMeshfilter = combinedGameObject.AddComponent<UnityEngine.MeshFilter>();
        UnityEngine.MeshRenderer combinedMeshRenderer = combinedGameObject.AddComponent<UnityEngine.MeshRenderer>();

        UnityEngine.MeshCollider combinedMeshCollider = combinedGameObject.AddComponent<UnityEngine.MeshCollider>();



        List<UnityEngine.Texture2D> output = null;
        UnityEngine.Texture2D atlas = null;
        UnityEngine.Rect[] result = null;

        if (createAtlas == true) {
            output = new List<UnityEngine.Texture2D>();
            atlas = new UnityEngine.Texture2D(1, 1, UnityEngine.TextureFormat.ARGB32, false);
            result = GetCombinedTexture(objectList, ref output, ref atlas);

        }


        if (rootTransform != null) {

            combinedGameObject.transform.parent = rootTransform;
        }

        UnityEngine.Mesh combinedMesh = new UnityEngine.Mesh();

        //create the mesh data now :-
        int totalVertices = 0;

        int totalIndices = 0;

        int uvSize = 0;
        int uv1Size = 0;
        int uv2Size = 0;


        // These totals only set the initial capacities of the lists below, so a mismatch just lets
        // a list grow.
        for (int i = 0; i < objectList.Count; i++) {



            if (objectList[i].activeSelf == false) {
                continue;
            }

            UnityEngine.MeshFilter meshFilter = objectList[i].GetComponent<UnityEngine.MeshFilter>();
            if (meshFilter != null && meshFilter.mesh != null) {
                totalVertices += meshFilter.mesh.vertexCount;

                totalIndices += meshFilter.mesh.GetIndices(0).Length;

                uvSize += meshFilter.mesh.uv.Length;
                uv1Size += meshFilter.mesh.uv1.Length;
                uv2Size += meshFilter.mesh.uv2.Length;
            }


        }

        List<UnityEngine.Vector3> vertices = new List<UnityEngine.Vector3>(totalVertices);

        List<int> meshIndices = new List<int>(totalIndices);


        List<UnityEngine.Vector3> normals = new List<UnityEngine.Vector3>(totalVertices);
        List<UnityEngine.Vector4> tangents = new List<UnityEngine.Vector4>(totalVertices);

        List<UnityEngine.Vector2> uvs = new List<UnityEngine.Vector2>(uvSize);
        List<UnityEngine.Vector2> uv1s = new List<UnityEngine.Vector2>(uv1Size);
        List<UnityEngine.Vector2> uv2s = new List<UnityEngine.Vector2>(uv2Size);

        // Each mesh's indices are shifted by the number of vertices already appended. For example,
        // after a 4-vertex quad, the next mesh's index 0 becomes 4.
        int vertexOffset = 0;

        // Topology is overwritten for each mesh, so the indices of every mesh are stored with the
        // topology of the last mesh processed.
        UnityEngine.MeshTopology topology = UnityEngine.MeshTopology.Points;
        for (int i = 0; i < objectList.Count; i++) {
            UnityEngine.MeshFilter meshFilter = objectList[i].GetComponent<UnityEngine.MeshFilter>();

            if (meshFilter != null && meshFilter.mesh != null) {

                topology = meshFilter.mesh.GetTopology(0);

                for (int j = 0; j < meshFilter.mesh.vertices.Length; j++) {

                    // Vertices are baked into world space with each source's transform, so the
                    // merged mesh carries no per-object transform.
                    UnityEngine.Vector3 localPoint = objectList[i].transform.TransformPoint(meshFilter.mesh.vertices[j]);

                    vertices.Add(localPoint);
                }


                for (int j = 0; j < meshFilter.mesh.GetIndices(0).Length; j++) {
                    meshIndices.Add(meshFilter.mesh.GetIndices(0)[j] + vertexOffset);
                }

                vertexOffset += meshFilter.mesh.vertices.Length;

                for (int j = 0; j < meshFilter.mesh.normals.Length; j++) {
                    normals.Add(meshFilter.mesh.normals[j]);
                }


                // Each tangent's direction is rotated into world space to match the vertices, and
                // its w handedness sign is kept.
                for (int j = 0; j < meshFilter.mesh.tangents.Length; j++) {
                    UnityEngine.Vector4 tangent = meshFilter.mesh.tangents[j];
                    UnityEngine.Vector3 worldTangent = objectList[i].transform.TransformDirection(new UnityEngine.Vector3(tangent.x, tangent.y, tangent.z));
                    tangents.Add(new UnityEngine.Vector4(worldTangent.x, worldTangent.y, worldTangent.z, tangent.w));
                }

                //textures
                int textureIndex = -1;
                // The atlas rect is found by matching the main texture's name against the packed
                // list, so two textures with the same name resolve to the first.
                if (createAtlas == true) {

                    for (int k = 0; k < output.Count; k++) {

                        if (meshFilter.gameObject.renderer.material.mainTexture.name == output[k].name) {
                            // i found the index of the texture:-
                            textureIndex = k;
                            break;
                        }
                    }



                }

                for (int j = 0; j < meshFilter.mesh.uv.Length; j++) {

                    UnityEngine.Vector2 uv = new UnityEngine.Vector2(meshFilter.mesh.uv[j].x, meshFilter.mesh.uv[j].y);

                    // Each UV is scaled into the object's atlas rect. For a rect with x 0.5, y 0,
                    // width 0.5 and height 0.5, the source UV (1, 1) becomes (1, 0.5).
                    if (textureIndex > -1) {

                        UnityEngine.Rect spriteUV = result[textureIndex];

                        float spriteY = spriteUV.x;
                        float spriteX = spriteUV.y;
                        uv.x = spriteY + meshFilter.mesh.uv[j].x * spriteUV.width;
                        uv.y = spriteX + meshFilter.mesh.uv[j].y * spriteUV.height;

                    }

                    uvs.Add(uv);
                }



                for (int j = 0; j < meshFilter.mesh.uv1.Length; j++) {

                    uv1s.Add(meshFilter.mesh.uv1[j]);
                }

                UnityEngine.Vector2[] originalUVS = meshFilter.mesh.uv2;

                //get the uv2 of this object in its local coordinate system i.e transform from local space to lightmap space 
                UnityEngine.Vector4 objUV2 = meshFilter.renderer.lightmapTilingOffset;

                // lightmapTilingOffset holds the scale in x and y and the offset in z and w. Each
                // uv2 becomes offset plus scale times uv, so scale (0.25, 0.25) and offset (0.5,
                // 0) map (1, 1) to (0.75, 0.25).
                UnityEngine.Vector2 scale = new UnityEngine.Vector2(objUV2.x, objUV2.y);
                UnityEngine.Vector2 offset = new UnityEngine.Vector2(objUV2.z, objUV2.w);

                for (int j = 0; j < originalUVS.Length; j++) {

                    UnityEngine.Vector2 result2 = offset + new UnityEngine.Vector2(scale.x * originalUVS[j].x, scale.y * originalUVS[j].y);
                   
                    uv2s.Add(result2);
                }

            }

            // This runs for every list entry, whether or not it had a mesh.
            objectList[i].SetActive(false);

        }


        combinedMesh.vertices = vertices.ToArray();
        combinedMesh.normals = normals.ToArray();
        combinedMesh.tangents = tangents.ToArray();
        combinedMesh.uv = uvs.ToArray();
        combinedMesh.uv1 = uv1s.ToArray();
        combinedMesh.uv2 = uv2s.ToArray();

        // Vertices are assigned before SetIndices because Unity checks each index against the
        // vertex count.
        combinedMesh.SetIndices(meshIndices.ToArray(), topology, 0);

        combinedMeshfilter.mesh = combinedMesh;

        if (addCollider == true) {

            // The collider gets its own mesh that holds only positions and indices.
            UnityEngine.Mesh colliderMesh = new UnityEngine.Mesh();

            colliderMesh.vertices = vertices.ToArray();
            colliderMesh.SetIndices(meshIndices.ToArray(), topology, 0);
            colliderMesh.RecalculateBounds();


            combinedMeshCollider.sharedMesh = colliderMesh;

        }

        // Every merged object renders with the first object's material, and its main texture is
        // replaced by the atlas when createAtlas is set.
        combinedMeshRenderer.material = objectList[0].GetComponent<UnityEngine.Renderer>().sharedMaterial;

        if (createAtlas == true) {
            combinedMeshRenderer.material.mainTexture = atlas;
        }

        combinedMeshRenderer.lightmapIndex = lightMapIndex;
        // Lightmap UVs were already baked into uv2, so the combined renderer uses an identity
        // scale and zero offset.
        combinedMeshRenderer.lightmapTilingOffset = new UnityEngine.Vector4(1f, 1f, 0f, 0f); // Now that we've uncoupled into the individual meshes, set the lightmap too.


        // Normals are rebuilt from the combined triangles, replacing the copied ones, and the
        // bounds are refreshed.
        combinedMeshfilter.mesh.RecalculateNormals();
        combinedMeshfilter.mesh.RecalculateBounds();


        return combinedGameObject;

    }

}
