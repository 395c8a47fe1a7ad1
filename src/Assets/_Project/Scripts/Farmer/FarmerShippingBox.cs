/*
 * Lets the farmer box chickens from an enclosure, carry the box, then load it onto a truck or
 * unpack it into the same enclosure. Pack picks birds through Available, limits the count with
 * Maximum and moves them into a new ShippingCrate. Load and Unpack end the carry, and each success
 * requests a save. Carried is the shared state: while it is set, Maximum returns zero so no second
 * box can be packed, and LateUpdate keeps the box in front of the farmer.
 */
using UnityEngine;
using System.Linq;

namespace Meltatix {
public sealed class FarmerShippingBox:MonoBehaviour{
 public GameObject cratePrefab; public ShippingCrate Carried{ get; private set; }
 public bool HasBox=>Carried; public string Message{ get; private set; } = "";
 FarmerChickenCatching catcher; FarmerStrength strength;
 public void RestoreCarried(ShippingCrate crate){ Carried=crate; Message="Saved chicken box restored — L at the truck."; }
 void Awake(){catcher=GetComponent<FarmerChickenCatching>(); strength=GetComponent<FarmerStrength>();}
 /// <summary>
 /// Unsold, not-in-transit residents of the pen, most expensive first with Id breaking ties, so
 /// Pack and Quote take the same birds in the same order.
 /// </summary>
 public FarmChickenResident[] Available(ChickenEnclosure pen){ return FindObjectsByType<FarmChickenResident>().Where(r=>r.Home==pen&&r.GetComponent<ChickenCare>()&&!r.GetComponent<ChickenCare>().inTransit&&!r.GetComponent<ChickenCare>().sold).OrderByDescending(r=>r.GetComponent<ChickenCare>().Price).ThenBy(r=>r.GetComponent<ChickenCare>().Id).ToArray(); }
 /// <summary>
 /// Smallest of carrying strength, available birds and free truck slots; for example, capacity 4, 6
 /// birds and 2 free slots allow 2.
 /// </summary>
 public int Maximum(ChickenEnclosure pen,ChickenTruckSales truck){ if(!strength) strength=GetComponent<FarmerStrength>(); if(!pen||!truck||HasBox||truck.Delivering||truck.Returning)return 0; return Mathf.Max(0,Mathf.Min(strength.BoxCapacity,Mathf.Min(Available(pen).Length,truck.capacity-truck.cargo.Count))); }
 public int Quote(ChickenEnclosure pen,int count)=>Available(pen).Take(Mathf.Max(0,count)).Sum(r=>r.GetComponent<ChickenCare>().Price);
 /// <summary>
 /// Plays the error sound and returns false, so a failing check can end with return Denied().
 /// </summary>
 bool Denied(){FarmSfx.UI("error");return false;}
 public bool Pack(ChickenEnclosure pen,int count,ChickenTruckSales truck){
  if(GetComponent<FarmerSupplies>()&&GetComponent<FarmerSupplies>().Busy)return Denied();
  if(!catcher)catcher=GetComponent<FarmerChickenCatching>();
  if(GetComponent<FarmerWaterBucket>()&&GetComponent<FarmerWaterBucket>().Carrying||!cratePrefab||!catcher.enabled||catcher.HeldCount>0||!pen||!pen.NearEntrance(transform)||count<1||count>Maximum(pen,truck)){Message="Stand at the enclosure with empty hands and truck space.";return Denied();}
  // A short result is refused rather than packing fewer birds than asked.
  var birds=Available(pen).Take(count).ToArray(); if(birds.Length!=count)return Denied();
  GameObject go=Object.Instantiate(cratePrefab);go.name="Carried chicken box";Carried=go.GetComponent<ShippingCrate>();Carried.source=pen;
  // Each bird is recorded with its current price, detached from the pen and marked in transit so
  // Available skips it. It is then hidden under the crate so it travels with the box.
  foreach(var bird in birds){var care=bird.GetComponent<ChickenCare>();Carried.cargo.Add(new ChickenTruckSales.Cargo{bird=care,id=care.Id,price=care.Price});bird.Detach();care.inTransit=true;care.transform.SetParent(go.transform,true);care.gameObject.SetActive(false);}
  Message=count+" chickens boxed — L at the truck. Q at this enclosure to unpack.";FarmSaveSystem.RequestSave();FarmSfx.Crate();return true;
 }
 public bool Load(ChickenTruckSales truck){ if(!HasBox||!truck||!truck.LoadBox(Carried,transform))return Denied();Carried=null;Message="Box loaded — coins arrive after delivery.";FarmSaveSystem.RequestSave();FarmSfx.Crate();return true;}
 public bool Unpack(){
  // Unpacking needs the box's own source pen, the farmer near its entrance, and room for the whole
  // cargo.
  if(!HasBox||!Carried.source||!Carried.source.NearEntrance(transform)||Carried.source.capacity-Carried.source.Count<Carried.cargo.Count){Message="Return to the original enclosure with enough space to unpack.";return Denied();}
  var box=Carried;
  // Loops over a copy because admitted birds are removed from cargo; a bird the pen refuses is
  // hidden again and stays boxed.
  foreach(var item in box.cargo.ToArray()){ var agent=item.bird.GetComponent<WildChickenAgent>();item.bird.gameObject.SetActive(true);if(!box.source.Admit(agent,transform)){item.bird.gameObject.SetActive(false);continue;}item.bird.inTransit=false;item.bird.transform.SetParent(null,true);box.cargo.Remove(item); }
  if(box.cargo.Count==0){Carried=null;Object.Destroy(box.gameObject);Message="Chickens returned to their enclosure.";FarmSaveSystem.RequestSave();FarmSfx.Crate();return true;}
  Message="Some chickens remain boxed; make space and try again.";return Denied();
 }
 void Update(){ if(catcher&&catcher.enabled&&!MeltatixHUD.Modal&&HasBox&&UnityEngine.InputSystem.Keyboard.current!=null&&UnityEngine.InputSystem.Keyboard.current.qKey.wasPressedThisFrame)Unpack(); }
 /// <summary>
 /// Runs after movement, so the box sits 0.95 up and 0.65 ahead in the farmer's local space.
 /// </summary>
 void LateUpdate(){ if(HasBox)Carried.transform.SetPositionAndRotation(transform.TransformPoint(new Vector3(0,.95f,.65f)),transform.rotation); }
}}
