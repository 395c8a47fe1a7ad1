/*
 * Tracks each chicken's food, water and comfort against its enclosure's stock and turns sustained
 * good care into a grade, a free-range flag and a sale price. A nearby-enclosure panel shows these
 * values, refills the enclosure and hands chickens to the farmer's catcher for sale. The truck
 * component locks each bird's price when it is loaded, drives a route, and runs a phase sequence:
 * Outbound, FadingOut, Away, FadingIn, Inbound. When the truck returns, it pays the farmer and
 * destroys the delivered birds and boxes. The inTransit and sold flags on ChickenCare stop care
 * updates and block double loading. Every state change requests a save, and the Restore methods
 * rebuild truck state from saved data.
 */
using Meltatix;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Meltatix {
public sealed class ChickenCare : MonoBehaviour {
    [Range(0,1)] public float food=.65f, water=.65f, comfort=.5f;
    /// <summary>
    /// goodCareSeconds is clamped to 0..premiumAfter and freeRangeSeconds to 0..freeRangeAfter in
    /// AdvanceCare.
    /// </summary>
    public float goodCareSeconds, freeRangeSeconds, healthyAfter=120f, premiumAfter=300f, freeRangeAfter=180f;
    public bool hasBeenHoused, inTransit, sold;
    [SerializeField] string identity;
    /// <summary>
    /// The id is created lazily in "N" format (32 hex digits, no dashes) and stored in the
    /// serialized field, so it persists; RestoreIdentity overwrites it with a saved value.
    /// </summary>
    public string Id { get { if (string.IsNullOrEmpty(identity)) identity = Guid.NewGuid().ToString("N"); return identity; } }
    public bool FreeRange => freeRangeSeconds >= freeRangeAfter;
    /// <summary>
    /// The weights sum to 1, so Condition stays in 0..1; the defaults give .35*.65 + .35*.65 +
    /// .30*.5 = .605.
    /// </summary>
    public float Condition => .35f*food + .35f*water + .30f*comfort;
    /// <summary>
    /// Because goodCareSeconds is clamped at premiumAfter, grade 3 needs the counter to sit exactly
    /// at its cap; a fresh bird with 0 seconds is grade 1.
    /// </summary>
    public int Grade => goodCareSeconds >= premiumAfter && Condition >= .8f ? 3 : goodCareSeconds >= healthyAfter && Condition >= .65f ? 2 : 1;
    public string GradeName => Grade == 3 ? "Premium ★★★" : Grade == 2 ? "Healthy ★★" : "Standard ★";
    /// <summary>
    /// The base is 35/20/10 plus 5 for free-range, scaled from half price at Condition ≤ .1 to full
    /// at ≥ .65. Example: grade 2, free-range, Condition .375 gives InverseLerp .5, factor .75,
    /// 25*.75 = 18.75, rounded to 19. The price is never below 1.
    /// </summary>
    public int Price => Mathf.Max(1, Mathf.RoundToInt((((Grade == 3) ? 35 : ((Grade == 2) ? 20 : 10)) + (FreeRange ? 5 : 0)) * Mathf.Lerp(.5f,1,Mathf.InverseLerp(.1f,.65f,Condition))));
    /// <summary>
    /// Touching Id here makes sure every chicken has an identity before any save or cargo lookup.
    /// </summary>
    void Awake() { var _ = Id; }
    public void RestoreIdentity(string id) { identity = id; }
    /// <summary>
    /// A bird without a resident component, or whose Home is null, takes the unhoused decay branch.
    /// </summary>
    void Update() { if (inTransit || sold) return; var resident = GetComponent<FarmChickenResident>(); AdvanceCare(Time.deltaTime, resident ? resident.Home : null); }
    public void AdvanceCare(float dt, ChickenEnclosure home) {
        // Negative frame times are treated as zero, so time never runs backwards.
        dt = Mathf.Max(0f,dt); if (inTransit || sold || dt == 0f) return;
        if (home) {
            hasBeenHoused = true;
            // Occupancy is mapped from the .65..1 range onto 0..1; for 8 of 10 the value is
            // (.8-.65)/.35 ≈ .43. Max(1) keeps a zero capacity from dividing by zero.
            float crowding = Mathf.InverseLerp(.65f,1f,(float)home.Count/Mathf.Max(1,home.capacity));
            // Open pens aim for 1 and cages for .88, and full crowding subtracts up to .25.
            float comfortTarget = (home.housing == ChickenEnclosure.Housing.OpenPen ? 1f : .88f) - crowding*.25f;
            // Enclosure stock at .25 or more gives a full target; feed at .1 gives .4.
            float foodTarget = Mathf.Clamp01(home.feed/.25f), waterTarget = Mathf.Clamp01(home.water/.25f);
            // Levels drop toward a lower target at 1/180 per second (a full drain takes 180 s) and
            // rise at 1/45 per second; water uses 120 s and 35 s.
            food = Mathf.MoveTowards(food,foodTarget,dt/(foodTarget<food ? 180f : 45f));
            water = Mathf.MoveTowards(water,waterTarget,dt/(waterTarget<water ? 120f : 35f));
            // This uses this tick's updated food and water. The comfort target shrinks to 15% when
            // the lower of the two is ≤ .15 and stays full at ≥ .7.
            comfortTarget *= Mathf.Lerp(.15f,1f,Mathf.InverseLerp(.15f,.7f,Mathf.Min(food,water)));
            comfort = Mathf.MoveTowards(comfort,comfortTarget,dt/(comfortTarget<comfort ? 60f : 120f));
            bool good = food >= .7f && water >= .7f && comfort >= .6f;
            // Good care adds dt; any other state subtracts half of dt, so lost time comes back
            // slower than it goes.
            goodCareSeconds = Mathf.Clamp(goodCareSeconds + (good ? dt : -dt*.5f),0f,premiumAfter);
            // Free-range time grows only in an open pen while care is good; otherwise it decays at
            // one fifth of the rate.
            if (home.housing == ChickenEnclosure.Housing.OpenPen && good) freeRangeSeconds = Mathf.Min(freeRangeAfter, freeRangeSeconds+dt);
            else freeRangeSeconds = Mathf.Max(0f,freeRangeSeconds-dt*.2f);
        } else {
            // Unhoused birds empty fully in 480 s (food) or 360 s (water), and comfort is left
            // unchanged. Good-care time is lost only while either level is below .35.
            food = Mathf.Max(0f,food-dt/480f); water = Mathf.Max(0f,water-dt/360f);
            if (food < .35f || water < .35f) goodCareSeconds = Mathf.Max(0f,goodCareSeconds-dt);
        }
    }
}
/// <summary>
/// The panel only appears while the farmer is at an enclosure entrance and the catcher is enabled;
/// H toggles the detail view.
/// </summary>
[RequireComponent(typeof(FarmerChickenCatching))] public sealed class ChickenCarePanel : MonoBehaviour {
    ChickenEnclosure near;
    FarmerChickenCatching catcher;
    bool open;
    float scanAt;
    Vector2 scroll;
    void Awake() => catcher = GetComponent<FarmerChickenCatching>();
    void Update() {
        if (MeltatixHUD.Active) return;
        if (!catcher.enabled) { open=false; near=null; return; }
        // The scene is scanned four times a second rather than every frame; the first enclosure
        // whose entrance is near wins.
        if (Time.time>scanAt) {
            scanAt=Time.time+.25f;
            var found=UnityEngine.Object.FindObjectsByType<ChickenEnclosure>().FirstOrDefault(p=>p.NearEntrance(transform));
            // Moving to another enclosure, or away from all of them, closes the panel so it does
            // not reopen on its own.
            if (found!=near) open=false;
            near=found;
        }
        // Keyboard.current is null when no keyboard is attached.
        if (near!=null && UnityEngine.InputSystem.Keyboard.current!=null && UnityEngine.InputSystem.Keyboard.current.hKey.wasPressedThisFrame) open=!open;
    }
    void OnGUI() {
        if (MeltatixHUD.Active) return;
        if (!near || !catcher.enabled) return;
        float x=20; GUI.Box(new Rect(x,195,320,30),"H — Housing, care & sale chickens");
        if (!open) return;
        // Residents are matched to the nearby enclosure by their Home reference and rebuilt on
        // every OnGUI pass.
        var residents=UnityEngine.Object.FindObjectsByType<FarmChickenResident>().Where(r=>r.Home==near).ToArray();
        GUI.Box(new Rect(x,230,440,Mathf.Min(490,Screen.height-260)),near.Label+" — "+near.Count+"/"+near.capacity);
        GUI.Label(new Rect(x+12,260,415,24),"Food "+Mathf.RoundToInt(near.feed*100)+"%  |  Water "+Mathf.RoundToInt(near.water*100)+"%");
        if (GUI.Button(new Rect(x+12,290,200,28),"Refill feed (free MVP)")) near.RefillFeed();
        if (GUI.Button(new Rect(x+220,290,200,28),"Refill water (free MVP)")) near.RefillWater();
        GUI.Label(new Rect(x+12,325,415,45),near.housing==ChickenEnclosure.Housing.OpenPen?"Open pen: better comfort; earns free-range over time.":"Cage: compact housing. Good care can still earn Premium.");
        float listHeight=Mathf.Max(80,Mathf.Min(330,Screen.height-410));
        // The content height of 100 per resident matches the row spacing y = i*100.
        scroll=GUI.BeginScrollView(new Rect(x+10,373,420,listHeight),scroll,new Rect(0,0,400,residents.Length*100f));
        // Residents without ChickenCare are skipped but keep their empty row.
        for (int i=0;i<residents.Length;i++) { FarmChickenResident r=residents[i]; var c=r.GetComponent<ChickenCare>(); if (!c) continue;
            float y=i*100f; GUI.Label(new Rect(0,y,395,23),c.GradeName+" | "+(c.FreeRange?"Free-range":"Conventional")+" | "+c.Price+" coins");
            GUI.Label(new Rect(0,y+23,395,22),"Food "+Mathf.RoundToInt(c.food*100)+"  Water "+Mathf.RoundToInt(c.water*100)+"  Comfort "+Mathf.RoundToInt(c.comfort*100));
            // This reads as a percentage of freeRangeAfter; it tops out at 100 because AdvanceCare
            // caps freeRangeSeconds there.
            GUI.Label(new Rect(0,y+45,250,22),"Free-range care: "+Mathf.RoundToInt(c.freeRangeSeconds/c.freeRangeAfter*100)+"%");
            if (GUI.Button(new Rect(248,y+47,145,27),"Collect for truck")) catcher.CollectForSale(r);
        }
        GUI.EndScrollView();
    }
}
[RequireComponent(typeof(TruckRouteDriver))] public sealed class ChickenTruckSales : MonoBehaviour {
    /// <summary>
    /// The price is copied at load time, so later changes in condition do not change the payout.
    /// </summary>
    [Serializable] public class Cargo { public ChickenCare bird; public string id; public int price; }
    public enum DeliveryPhase { Loading, Outbound, FadingOut, Away, FadingIn, Inbound }
    public int capacity=6; public float loadingDistance=4.5f;
    public List<Cargo> cargo=new List<Cargo>();
    public FarmerStrength farmer; public Transform cargoAnchor;
    public float deliveryWaitSeconds=30f; public float fadeSeconds=1.2f;
    /// <summary>
    /// Each entry keeps a renderer's shared materials, its transparent copies, its enabled flag and
    /// its shadow mode, so EndFade can put them back.
    /// </summary>
    readonly List<(Renderer renderer,Material[] originalMaterials,Material[] fadeMaterials,bool originalEnabled,UnityEngine.Rendering.ShadowCastingMode originalShadow)> fades=new List<(Renderer,Material[],Material[],bool,UnityEngine.Rendering.ShadowCastingMode)>();
    readonly List<ShippingCrate> loadedBoxes=new List<ShippingCrate>();
    TruckRouteDriver driver;
    public string Status { get; private set; } = "Load cared-for chickens to sell.";
    public DeliveryPhase Phase { get; private set; }
    string shipmentId;
    public bool Delivering { get; private set; }
    public bool Returning { get; private set; }
    float noticeUntil, phaseTime;
    Collider[] truckColliders;
    bool[] colliderEnabled;
    /// <summary>
    /// This sums the locked cargo prices and is 0 when the truck is empty.
    /// </summary>
    public int QuotedTotal { get { int total=0; foreach (var item in cargo) total += item.price; return total; } }
    void Awake() => driver = GetComponent<TruckRouteDriver>();
    /// <summary>
    /// Crates and birds are deactivated, and their fade entries are marked originally disabled, so
    /// Fade and EndFade keep them hidden while the truck body reappears.
    /// </summary>
    void HideDeliveredCargo() {
        foreach (var box in loadedBoxes) if (box) box.gameObject.SetActive(false);
        foreach (var item in cargo) if (item.bird) item.bird.gameObject.SetActive(false);
        for (int i=0;i<fades.Count;i++) {
            var fade=fades[i];
            if (!fade.renderer || (!fade.renderer.GetComponentInParent<ShippingCrate>() && !fade.renderer.GetComponentInParent<ChickenCare>())) continue;
            fades[i]=(fade.renderer,fade.originalMaterials,fade.fadeMaterials,false,fade.originalShadow);
        }
    }
    public bool Near(Transform player) => player && Vector3.Distance(player.position,transform.position) < loadingDistance;
    public System.Collections.Generic.IReadOnlyList<ShippingCrate> SavedBoxes => loadedBoxes;
    public string SavedShipment => shipmentId;
    public float SavedPhaseTime => phaseTime;
    /// <summary>
    /// This places boxes in the same layout as LoadBox but skips its checks and the save request.
    /// </summary>
    public void RestoreBox(ShippingCrate box) { cargo.AddRange(box.cargo); int i=loadedBoxes.Count; loadedBoxes.Add(box); box.transform.SetParent(cargoAnchor?cargoAnchor:transform,false); box.transform.localPosition=new Vector3((i%2==0?-.47f:.47f),.05f+(i/6)*.72f,((i%6)/2-1)*.8f); box.transform.localRotation=Quaternion.identity; box.transform.localScale=Vector3.one*.82f; }
    /// <summary>
    /// Delivering and Returning are derived from the phase. Fade phases rebuild the transparent
    /// materials at the matching alpha: Away 0, FadingOut 1 - elapsed/fadeSeconds, FadingIn
    /// elapsed/fadeSeconds. For example, elapsed .6 with fadeSeconds 1.2 in FadingOut gives .5.
    /// </summary>
    public void RestoreDelivery(int phase,float elapsed,string shipment) { Phase=(DeliveryPhase)phase; phaseTime=elapsed; shipmentId=shipment; Delivering=Phase!=DeliveryPhase.Loading; Returning=(Phase==DeliveryPhase.FadingIn||Phase==DeliveryPhase.Inbound); Status=Delivering?"Saved delivery resumed — payment on return.":"Saved truck cargo restored."; if (Phase==DeliveryPhase.FadingOut||Phase==DeliveryPhase.Away||Phase==DeliveryPhase.FadingIn) { BeginFade(); Fade(Phase==DeliveryPhase.Away?0f:(Phase==DeliveryPhase.FadingOut?1f-Mathf.Clamp01(elapsed/fadeSeconds):Mathf.Clamp01(elapsed/fadeSeconds))); if(Phase==DeliveryPhase.Away) HideColliders(); } if (Phase==DeliveryPhase.Away || Returning) HideDeliveredCargo(); }
    public bool LoadBox(ShippingCrate box, Transform player) {
        if (!driver) driver=GetComponent<TruckRouteDriver>();
        // A box is rejected if it would overflow the truck; with capacity 6, 4 birds aboard plus a
        // box of 3 is refused.
        if (!box || box.cargo.Count==0 || !Near(player) || driver.IsDriving || Delivering || Returning || cargo.Count + box.cargo.Count > capacity) return false;
        // Every bird must exist, be in transit and unsold, and have an id unique within the box
        // and not already aboard. One failure rejects the whole box before anything is added.
        var ids=new System.Collections.Generic.HashSet<string>(); foreach (var item in box.cargo) if (!item.bird || !item.bird.inTransit || item.bird.sold || !ids.Add(item.id) || cargo.Exists(c=>c.id==item.id)) return false;
        cargo.AddRange(box.cargo);
        int index=loadedBoxes.Count; loadedBoxes.Add(box);
        box.transform.SetParent(cargoAnchor ? cargoAnchor : transform,false);
        // Even slots go left (-.47) and odd slots right (.47); z steps -.8, 0, .8 per pair, and
        // each group of 6 stacks .72 higher. Index 7 lands at (.47, .77, -.8).
        box.transform.localPosition=new Vector3((index%2==0?-.47f:.47f),.05f+(index/6)*.72f,((index%6)/2-1)*.8f);
        box.transform.localRotation=Quaternion.identity; box.transform.localScale=Vector3.one*.82f;
        Status="Loaded box of "+box.cargo.Count+" chickens. "+QuotedTotal+" coins pending delivery.";
        FarmSaveSystem.RequestSave(); return true;
    }
    public bool Load(WildChickenAgent bird,Transform player)
    {
        if (!driver) driver=GetComponent<TruckRouteDriver>();
        if(!Near(player)||driver.IsDriving||Delivering||Returning||cargo.Count>=capacity||!bird||!bird.IsCaught) return false;
        var care=bird.GetComponent<ChickenCare>(); if(!care||!care.hasBeenHoused||care.inTransit||care.sold||cargo.Exists(c=>c.id==care.Id)) return false;
        // Setting inTransit stops ChickenCare.Update from changing the bird's care values.
        cargo.Add(new Cargo{bird=care,id=care.Id,price=care.Price});
        care.inTransit=true; bird.SetStruggling(false); bird.enabled=false;
        var resident=bird.GetComponent<FarmChickenResident>(); if(resident) resident.Detach();
        // The bird is hidden and made non-solid, then reparented while keeping its world pose
        // before its local pose is set.
        foreach(var col in bird.GetComponentsInChildren<Collider>()) col.enabled=false;
        foreach(var rend in bird.GetComponentsInChildren<Renderer>()) rend.enabled=false;
        bird.transform.SetParent((cargoAnchor?cargoAnchor:transform),true); int i=cargo.Count-1;
        // Birds alternate x ±.43, and z steps .65 for each pair, starting at -.65.
        bird.transform.localPosition=new Vector3((i%2==0?-.43f:.43f),0f,(i/2-1)*.65f); bird.transform.localRotation=Quaternion.identity;
        Status="Crated "+care.GradeName+" — price locked at "+care.Price+" coins."; FarmSaveSystem.RequestSave(); return true;
    }
    public bool Dispatch()
    {
        if (!driver) driver=GetComponent<TruckRouteDriver>();
        // BeginTrip(false) starts the outbound leg; if it fails, nothing changes.
        if(Delivering||Returning||cargo.Count==0||!driver.BeginTrip(false)) return false;
        // A fresh shipment id is created per trip and passed to PayTruckDelivery.
        shipmentId=Guid.NewGuid().ToString("N"); Delivering=true; Phase=DeliveryPhase.Outbound; phaseTime=0f;
        Status="Truck departing — "+QuotedTotal+" coins paid on return."; FarmSaveSystem.RequestSave(); return true;
    }
    public bool CompleteDelivery()
    {
        // Payment happens only on the inbound leg, after the driver has finished the return route.
        if(!Delivering||Phase!=DeliveryPhase.Inbound||!driver.Finished||!driver.Returning) return false;
        // If payment fails, the cargo and phase stay as they are, so AdvanceDelivery calls this
        // again on the next frame.
        int total=QuotedTotal; if(!farmer||!farmer.PayTruckDelivery(shipmentId,total)) return false;
        FarmQuests.Report("delivered", cargo.Count);
        Delivering=false; Returning=false; Phase=DeliveryPhase.Loading;
        // Birds are flagged sold before they are destroyed.
        foreach(var item in cargo) if(item.bird){ item.bird.sold=true; item.bird.gameObject.SetActive(false); Destroy(item.bird.gameObject); }
        cargo.Clear(); foreach(var box in loadedBoxes) if(box) Destroy(box.gameObject); loadedBoxes.Clear();
        Status="Truck returned! Delivery complete: +"+total+" coins."; noticeUntil=Time.time+6f; FarmSaveSystem.RequestSave(); return true;
    }
    public void AdvanceDelivery(float dt)
    {
        // phaseTime accumulates across frames and resets at each transition.
        dt=Mathf.Max(0f,dt); phaseTime+=dt;
        // Outbound waits for the driver to finish, then FadingOut fades over fadeSeconds and hides
        // the colliders and cargo. Away waits deliveryWaitSeconds, then starts the return trip,
        // which is retried each frame if it fails. FadingIn fades back in and ends the fade, and
        // Inbound completes the delivery on arrival. Max(.05) keeps a zero fadeSeconds from
        // dividing by zero.
        if(Phase==DeliveryPhase.Outbound && driver.Finished){ BeginFade(); Phase=DeliveryPhase.FadingOut; phaseTime=0f; Status="Leaving the island to deliver chickens…"; }
        else if(Phase==DeliveryPhase.FadingOut){ Fade(1f - Mathf.Clamp01(phaseTime/Mathf.Max(.05f,fadeSeconds))); if(phaseTime>=fadeSeconds){ HideColliders(); HideDeliveredCargo(); Phase=DeliveryPhase.Away; phaseTime=0f; Status="Off-island delivery — returning in "+deliveryWaitSeconds.ToString("0")+" seconds."; } }
        else if(Phase==DeliveryPhase.Away && phaseTime>=deliveryWaitSeconds){ RestoreColliders(); if(driver.BeginTrip(true)){ for(int i=0;i<fades.Count;i++){ var fade=fades[i]; if(fade.renderer && fade.renderer.GetComponentInParent<ChickenCare>()) fades[i]=(fade.renderer,fade.originalMaterials,fade.fadeMaterials,false,fade.originalShadow); } Returning=true; Phase=DeliveryPhase.FadingIn; phaseTime=0f; Status="Truck returning — payment at the loading point."; } }
        else if(Phase==DeliveryPhase.FadingIn){ Fade(Mathf.Clamp01(phaseTime/Mathf.Max(.05f,fadeSeconds))); if(phaseTime>=fadeSeconds){ EndFade(); Phase=DeliveryPhase.Inbound; phaseTime=0f; } }
        else if(Phase==DeliveryPhase.Inbound && driver.Finished) CompleteDelivery();
    }
    /// <summary>
    /// Every child renderer gets material copies; those with _Surface are switched to alpha-blended
    /// transparent with depth writes off, and shadows are turned off during the fade.
    /// </summary>
    void BeginFade()
    {
        foreach(var r in GetComponentsInChildren<Renderer>())
        {
            var original=r.sharedMaterials; var fading=new Material[original.Length];
            for(int i=0;i<original.Length;i++)
            {
                var m=new Material(original[i]);
                if(m.HasProperty("_Surface"))
                {
                    m.SetFloat("_Surface",1f); m.SetFloat("_SrcBlend",(float)UnityEngine.Rendering.BlendMode.SrcAlpha); m.SetFloat("_DstBlend",(float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha); m.SetFloat("_ZWrite",0f);
                    m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT"); m.SetOverrideTag("RenderType","Transparent"); m.renderQueue=(int)UnityEngine.Rendering.RenderQueue.Transparent;
                }
                fading[i]=m;
            }
            fades.Add((r,original,fading,r.enabled,r.shadowCastingMode));
            r.sharedMaterials=fading; r.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }
    /// <summary>
    /// The original _BaseColor alpha is scaled, and renderers turn off near zero alpha or if they
    /// started disabled.
    /// </summary>
    void Fade(float alpha)
    {
        foreach(var fade in fades)
        {
            if(!fade.renderer) continue;
            fade.renderer.enabled=fade.originalEnabled && alpha>.001f;
            for(int i=0;i<fade.fadeMaterials.Length;i++) if(fade.fadeMaterials[i].HasProperty("_BaseColor")) { var color=fade.originalMaterials[i].GetColor("_BaseColor"); color.a*=alpha; fade.fadeMaterials[i].SetColor("_BaseColor",color); }
        }
    }
    /// <summary>
    /// Enabled states are recorded so RestoreColliders can restore exactly what was on.
    /// </summary>
    void HideColliders()
    {
        truckColliders=GetComponentsInChildren<Collider>(); colliderEnabled=new bool[truckColliders.Length];
        for(int i=0;i<truckColliders.Length;i++){ colliderEnabled[i]=truckColliders[i].enabled; truckColliders[i].enabled=false; }
    }
    void RestoreColliders()
    {
        // After restoring, the array is cleared, so repeated calls do nothing.
        if(truckColliders==null) return;
        for(int i=0;i<truckColliders.Length;i++) if(truckColliders[i]) truckColliders[i].enabled=colliderEnabled[i];
        truckColliders=null;
    }
    /// <summary>
    /// The original materials, visibility and shadows are restored, then the temporary copies are
    /// destroyed.
    /// </summary>
    void EndFade()
    {
        foreach(var fade in fades)
        {
            if(fade.renderer) { fade.renderer.sharedMaterials=fade.originalMaterials; fade.renderer.enabled=fade.originalEnabled; fade.renderer.shadowCastingMode=fade.originalShadow; }
            foreach(var m in fade.fadeMaterials) if(m) Destroy(m);
        }
        fades.Clear();
    }
    /// <summary>
    /// Cleans up fade materials and colliders if the truck is removed mid-trip.
    /// </summary>
    void OnDestroy() { EndFade(); RestoreColliders(); }
    void Update()
    {
        AdvanceDelivery(Time.deltaTime);
        // L loads only when no modal is open and the farmer is near the truck.
        if(!MeltatixHUD.Modal && farmer && Near(farmer.transform) && UnityEngine.InputSystem.Keyboard.current!=null && UnityEngine.InputSystem.Keyboard.current.lKey.wasPressedThisFrame)
        {
            var catcher=farmer.GetComponent<FarmerChickenCatching>(); var box=farmer.GetComponent<FarmerShippingBox>();
            // A held box is loaded; otherwise the catcher tries its held chicken. The hint appears
            // only when that attempt fails.
            if(catcher && catcher.enabled && (box && box.HasBox ? !box.Load(this) : !catcher.TryLoadTruck(this))) Status="Pack a box using the enclosure book. Truck must be parked with space.";
        }
    }
    void OnGUI()
    {
        if (MeltatixHUD.Active) return;
        // The panel stays visible while near the truck, during a trip, and for 6 s after a
        // completed delivery.
        if(!farmer) return; bool near=Near(farmer.transform); if(!near && !Delivering && !Returning && Time.time>noticeUntil) return;
        float x=Screen.width-355;
        GUI.Box(new Rect(x,20,335,160),"Chicken transport"); GUI.Label(new Rect(x+12,48,310,45),Status);
        GUI.Label(new Rect(x+12,94,310,24),"Cargo "+cargo.Count+"/"+capacity+"   Sale total: "+QuotedTotal+" coins");
        if(near && !Delivering && !Returning)
        {
            GUI.Label(new Rect(x+12,120,310,24),"L — Load held chicken");
            // A route needs at least two points and a length of at least 1.
            bool routeReady=driver && driver.route && driver.route.points.Count>1 && driver.route.Length>=1f;
            // GUI.enabled is saved and restored so only the Dispatch button is greyed out.
            var wasEnabled=GUI.enabled; GUI.enabled=wasEnabled && routeReady && cargo.Count>0;
            if(GUI.Button(new Rect(x+12,145,310,25),routeReady?"Dispatch delivery":"Draw a truck route first")) Dispatch();
            GUI.enabled=wasEnabled;
        }
    }
}
}
