/*
 * Turns paired position and look-at transforms into a timed camera move. Rebuild derives and
 * smooths a yaw and pitch per node, then samples the position spline into a cumulative time table.
 * Evaluate maps 0–1 progress through eased timing and a binary search of that table back to a
 * spline parameter, so speed stays near cruiseSpeed despite uneven node spacing. The table is
 * built lazily and cleared by OnValidate, so inspector edits apply on the next query.
 */
using UnityEngine;

namespace Meltatix {
/// <summary>
/// Scene-authored spline for a cinematic camera flight.
/// Look directions are blended with a Gaussian average over the distance along the path.
/// </summary>
public sealed class CinematicDollyPath:MonoBehaviour{
 public Transform[] points; public Transform[] lookAt; public bool closed;
 [Range(25,70)] public float lens=48; [Min(.1f)] public float cruiseSpeed=1.7f;[Min(1)] public float turnSpeed=18;
 [Tooltip("Distance in metres over which neighbouring look directions blend.")][Range(.1f,8)] public float lookSmoothingDistance=2.5f;
 float[] times; float[] yaw,pitch; float physicalLength;
 public bool Valid{get{if(points==null||lookAt==null||points.Length<2||lookAt.Length!=points.Length)return false;for(int i=0;i<points.Length;i++){if(!points[i]||!lookAt[i])return false;}return true;}}
 public float Length{get{if(times==null)Rebuild();return physicalLength;}}
 /// <summary>
 /// Open paths divide by .92 because Evaluate spends that share of progress on the table, so its
 /// linear middle moves at cruise pace.
 /// </summary>
 public float RecommendedDuration{get{if(times==null)Rebuild();return times==null?0:times[times.Length-1]/(closed?1:.92f);}}
 int Segments=>closed?points.Length:points.Length-1;
 public void Rebuild(){
  times=null;physicalLength=0;if(!Valid)return;
  yaw=new float[points.Length];pitch=new float[points.Length];
  // Yaw is unwrapped against the previous node, so 170 then -170 becomes 190 and interpolation
  // never spins the long way. A near-zero look vector reuses the previous node's direction, or
  // forward at the first node.
  for(int i=0;i<points.Length;i++){var direction=lookAt[i].position-points[i].position;if(direction.sqrMagnitude<.001f)direction=i>0?lookAt[i-1].position-points[i-1].position:Vector3.forward;direction.Normalize();float sourceYaw=Mathf.Atan2(direction.x,direction.z)*Mathf.Rad2Deg;yaw[i]=i==0?sourceYaw:yaw[i-1]+Mathf.DeltaAngle(yaw[i-1],sourceYaw);pitch[i]=-Mathf.Asin(Mathf.Clamp(direction.y,-1,1))*Mathf.Rad2Deg;}
  var nodeDistances=new float[points.Length];for(int i=1;i<points.Length;i++)nodeDistances[i]=nodeDistances[i-1]+Vector3.Distance(Node(i-1),Node(i));
  // Two Gaussian passes with sigma lookSmoothingDistance over chord distance, skipping nodes
  // beyond three sigma. Closed paths measure separation the shorter way round the loop, and yaw is
  // averaged as offsets from the node's own heading.
  for(int pass=0;pass<2;pass++){var yawSource=(float[])yaw.Clone();var pitchSource=(float[])pitch.Clone();float window=Mathf.Max(.1f,lookSmoothingDistance);for(int i=0;i<points.Length;i++){float weightSum=0,yawSum=0,pitchSum=0;for(int j=0;j<points.Length;j++){float separation=Mathf.Abs(nodeDistances[j]-nodeDistances[i]);if(closed)separation=Mathf.Min(separation,nodeDistances[nodeDistances.Length-1]+Vector3.Distance(Node(0),Node(points.Length-1))-separation);if(separation>window*3)continue;float weight=Mathf.Exp(-.5f*separation*separation/(window*window));yawSum+=(yawSource[i]+Mathf.DeltaAngle(yawSource[i],yawSource[j]))*weight;pitchSum+=pitchSource[j]*weight;weightSum+=weight;}yaw[i]=yawSum/weightSum;pitch[i]=pitchSum/weightSum;}}
  times=new float[Segments*80+1];var previous=Position(0);float turnSlowdown=1;
  // 80 samples per segment turn distance into seconds at cruiseSpeed. At each segment end, the
  // turn across that segment is compared with turnSpeed; for example, 90 degrees over 2 s at 18
  // deg/s gives 2.5.
  for(int index=1;index<times.Length;index++){float parameter=index/(float)(times.Length-1);var p=Position(parameter);var r=Rotation(parameter);float gap=Vector3.Distance(previous,p);physicalLength+=gap;float duration=gap/Mathf.Max(.1f,cruiseSpeed);if(index%80==0){float earlier=(index-80)/(float)(times.Length-1),segmentDuration=times[index-1]+duration-times[index-80];if(segmentDuration>.001f)turnSlowdown=Mathf.Max(turnSlowdown,Quaternion.Angle(Rotation(earlier),r)/(Mathf.Max(1,turnSpeed)*segmentDuration));}times[index]=times[index-1]+duration;previous=p;}
  // The slowdown is capped at 1.25 and stretches every time equally, so the 2.5 above becomes
  // 1.25.
  turnSlowdown=Mathf.Min(turnSlowdown,1.25f);
  for(int i=1;i<times.Length;i++)times[i]*=turnSlowdown;
 }
 Vector3 Node(int i){int n=points.Length;return points[closed?((i%n)+n)%n:Mathf.Clamp(i,0,n-1)].position;}
 public Vector3 Position(float parameter)
 {
  // Clamping a to the last segment lets parameter 1 land at t=1 on that segment instead of
  // indexing past it.
  float scaled=Mathf.Clamp01(parameter)*Segments;int a=Mathf.Min((int)scaled,Segments-1);float t=scaled-a;
  var p0=Node(a-1);var p1=Node(a);var p2=Node(a+1);var p3=Node(a+2);
  // Tangents use 0.3 of the neighbour span; on open paths the end nodes are clamped, so the end
  // tangents are shorter.
  Vector3 m1=(p2-p0)*.3f,m2=(p3-p1)*.3f;
  return(2*t*t*t-3*t*t+1)*p1+(t*t*t-2*t*t+t)*m1+(-2*t*t*t+3*t*t)*p2+(t*t*t-t*t)*m2;
 }
 public void Evaluate(float progress,out Vector3 position,out Quaternion rotation)
 {
  if(times==null)Rebuild();if(!Valid){position=transform.position;rotation=transform.rotation;return;}
  float raw=Mathf.Clamp01(progress);
  // Open paths ease in over the first 8% and out over the last 8% of progress. The pieces meet at
  // .04 and .88 with matching slope, and dividing by .92 rescales the result to 0–1.
  if(!closed){raw=raw<.08f?raw*raw/.16f:raw>.92f?.92f-(1-raw)*(1-raw)/.16f:raw-.04f;raw/=.92f;}
  float target=raw*times[times.Length-1];int low=0,high=times.Length-1;
  while(high-low>1){int middle=(low+high)/2;if(times[middle]<target)low=middle;else high=middle;}
  // The fractional sample index found by the search becomes the spline parameter.
  float parameter=(low+Mathf.InverseLerp(times[low],times[high],target))/(times.Length-1);
  position=Position(parameter);rotation=Rotation(parameter);
 }
 Quaternion Rotation(float parameter)
 {
  float scaled=Mathf.Clamp01(parameter)*Segments;int a=Mathf.Min((int)scaled,Segments-1);float t=scaled-a;
  return Quaternion.Euler(Angle(pitch,a,t,false),Angle(yaw,a,t,true),0);
 }
 float Angle(float[] values,int index,float t,bool heading)
 {
  int count=values.Length;float At(int i)=>closed?values[((i%count)+count)%count]:values[Mathf.Clamp(i,0,count-1)];
  float v0=At(index),v1=At(index+1),p0=At(index-1),p1=At(index+2);
  if(heading){p0=v0+Mathf.DeltaAngle(v0,p0);v1=v0+Mathf.DeltaAngle(v0,v1);p1=v1+Mathf.DeltaAngle(v1,p1);}
  // Harmonic-mean tangents are zero at a local peak, which prevents overshoot; slopes 10 and 30
  // give 15.
  float Tangent(float a,float b)=>a*b<=0?0:2*a*b/(a+b);float m1=Tangent(v0-p0,v1-v0),m2=Tangent(v1-v0,p1-v1);
  return(2*t*t*t-3*t*t+1)*v0+(t*t*t-2*t*t+t)*m1+(-2*t*t*t+3*t*t)*v1+(t*t*t-t*t)*m2;
 }
 void OnValidate()=>times=null;
 void OnDrawGizmosSelected(){
  if(!Valid)return;Gizmos.color=Color.cyan;var previous=Position(0);
  for(int i=1;i<=240;i++){var next=Position(i/240f);Gizmos.DrawLine(previous,next);previous=next;}
  for(int i=0;i<points.Length;i++){Gizmos.color=Color.cyan;Gizmos.DrawWireSphere(points[i].position,.3f);Gizmos.color=new Color(1,.8f,.2f,.7f);Gizmos.DrawLine(points[i].position,lookAt[i].position);}
 }
}}
