/*
 * Holds a packed box's source enclosure and cargo list, and shows up to three bobbing chicken
 * figures in place of the lid while there is cargo. LateUpdate rebuilds the figures only when the
 * shown count changes. The figures share one generated mesh and four materials, built on first
 * need and destroyed with the crate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Meltatix {
public sealed class ShippingCrate:MonoBehaviour{
 public ChickenEnclosure source;public List<ChickenTruckSales.Cargo> cargo=new List<ChickenTruckSales.Cargo>();
 readonly List<Transform> passengers=new List<Transform>();readonly List<Renderer> lids=new List<Renderer>();Mesh birdMesh;Material[] colours;int shown=-1;float phase;
 /// <summary>
 /// A random phase keeps separate crates from bobbing in step; lid renderers are found by the name
 /// Lid slat.
 /// </summary>
 void Awake(){phase=Random.value*6.28f;foreach(var item in GetComponentsInChildren<Renderer>())if(item.name=="Lid slat")lids.Add(item);}
 void LateUpdate(){
  int count=Mathf.Min(3,cargo.Count);if(count!=shown){RefreshPassengers(count);shown=count;}
  // Figures are spaced 0.29 apart around the centre, with the second set back, and each bobs and
  // sways on offset sine waves.
  for(int i=0;i<passengers.Count;i++){float time=Time.time*2.1f+phase+i*2.4f;float x=count==1?0:(i-(count-1)*.5f)*.29f;passengers[i].localPosition=new Vector3(x,.36f+Mathf.Sin(time)*.012f,i==1?-.11f:.07f);passengers[i].localRotation=Quaternion.Euler(0,Mathf.Sin(time*.63f)*12+(i-1)*15,Mathf.Sin(time*.8f)*3);}
 }
 void RefreshPassengers(int count){
  // Each figure is deactivated first because Destroy takes effect only at the end of the frame.
  foreach(var item in passengers)if(item){item.gameObject.SetActive(false);Destroy(item.gameObject);}passengers.Clear();
  // Lids show only when the box is empty.
  foreach(var lid in lids)if(lid)lid.enabled=count==0;if(count==0)return;
  if(!birdMesh)BuildBird();
  for(int i=0;i<count;i++){var part=new GameObject("Peeking chicken "+(i+1));part.transform.SetParent(transform,false);part.AddComponent<MeshFilter>().sharedMesh=birdMesh;var render=part.AddComponent<MeshRenderer>();render.sharedMaterials=colours;render.shadowCastingMode=ShadowCastingMode.Off;passengers.Add(part.transform);}
 }
 void BuildBird(){
  // One URP Lit material for each submesh index used by the parts below.
  colours=new Material[4]; Color[] palette={new Color(.94f,.89f,.71f),new Color(.76f,.15f,.09f),new Color(.98f,.61f,.12f),new Color(.09f,.075f,.055f)};
  for(int i=0;i<4;i++){colours[i]=new Material(Shader.Find("Universal Render Pipeline/Lit"));colours[i].color=palette[i];}
  var vertices=new List<Vector3>();var triangles=new[]{new List<int>(),new List<int>(),new List<int>(),new List<int>()};
  // Builds a sphere of 6 rings of 8 vertices, poles included, as 80 triangles in the given
  // submesh.
  void Oval(Vector3 centre,Vector3 radius,int material){int start=vertices.Count;const int rings=5,sides=8;for(int i=0;i<=rings;i++){float p=Mathf.PI*i/rings;for(int j=0;j<sides;j++){float h=Mathf.PI*2*j/sides;vertices.Add(centre+Vector3.Scale(radius,new Vector3(Mathf.Sin(p)*Mathf.Cos(h),Mathf.Cos(p),Mathf.Sin(p)*Mathf.Sin(h))));}}for(int i=0;i<rings;i++)for(int j=0;j<sides;j++){int a=start+i*sides+j,b=start+i*sides+(j+1)%sides,c=a+sides,d=b+sides;triangles[material].AddRange(new[]{a,b,c,b,d,c});}}
  Oval(Vector3.zero,new Vector3(.135f,.20f,.15f),0);Oval(new Vector3(0,.245f,.035f),new Vector3(.115f,.12f,.11f),0);Oval(new Vector3(-.125f,-.01f,0),new Vector3(.035f,.11f,.09f),0);Oval(new Vector3(.125f,-.01f,0),new Vector3(.035f,.11f,.09f),0);
  for(int i=0;i<3;i++)Oval(new Vector3(0,.36f,.035f+(i-1)*.045f),new Vector3(.025f,.045f,.03f),1);Oval(new Vector3(0,.19f,.13f),new Vector3(.027f,.04f,.024f),1);Oval(new Vector3(-.077f,.265f,.117f),new Vector3(.018f,.023f,.013f),3);Oval(new Vector3(.077f,.265f,.117f),new Vector3(.018f,.023f,.013f),3);
  // A four-vertex tetrahedron pointing forward forms the beak in submesh 2.
  int beak=vertices.Count;vertices.AddRange(new[]{new Vector3(-.043f,.24f,.13f),new Vector3(.043f,.24f,.13f),new Vector3(0,.21f,.13f),new Vector3(0,.225f,.205f)});triangles[2].AddRange(new[]{beak,beak+3,beak+1,beak+1,beak+3,beak+2,beak+2,beak+3,beak,beak,beak+1,beak+2});
  birdMesh=new Mesh{name="Lightweight crate chicken"};birdMesh.SetVertices(vertices);birdMesh.subMeshCount=4;for(int i=0;i<4;i++)birdMesh.SetTriangles(triangles[i],i);birdMesh.RecalculateNormals();birdMesh.RecalculateBounds();
 }
 /// <summary>
 /// The mesh and materials are created at runtime, so the crate releases them itself.
 /// </summary>
 void OnDestroy(){if(birdMesh)Destroy(birdMesh);if(colours!=null)foreach(var material in colours)if(material)Destroy(material);}
}}
