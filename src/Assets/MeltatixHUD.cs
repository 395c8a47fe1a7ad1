/*
 * Builds and runs the player's UI Toolkit interface. It covers a heads-up layer (coins, strength,
 * truck status, action prompt, hold bar, toasts), food and water pins over nearby enclosures, a
 * first-day guidance card with a destination marker, a care handbook, a shop, a quest journal and
 * a pause menu. OnEnable creates the panel settings and document, and Build creates the fixed
 * elements once. Update reads keys, calls Refresh every 0.25 s and Scan every 2 s; LateUpdate
 * blocks HUD input when modal, updates the guide and places pins. The page field picks the overlay
 * (0 none, 1 care, 2 shop, 3 journal): RefreshPage rebuilds it and UpdatePageValues fills its live
 * values. Pausing sets Time.timeScale to 0, so every timer here uses unscaled time.
 */
using System.Linq; using System.Collections.Generic; using UnityEngine; using UnityEngine.InputSystem; using UnityEngine.UIElements; using Cursor=UnityEngine.Cursor;
namespace Meltatix {
/// <summary>
/// A negative execution order makes this component's event functions run before those of scripts
/// left at the default order 0.
/// </summary>
[DefaultExecutionOrder(-100)]
public sealed class MeltatixHUD:MonoBehaviour{
    [HideInInspector] public Transform tutorialBridge;
    /// <summary>
    /// guideDots holds one marker per first-day step. legacyQuestPanel is the quest tracker box,
    /// which is hidden while the guidance system is active.
    /// </summary>
    VisualElement legacyQuestPanel,firstDayCard,destinationPin; Label guideStep,guideTitle,guideBody,guideKey,destinationText; VisualElement destinationArrow; readonly VisualElement[] guideDots=new VisualElement[5]; Button resumeGuidance;
    /// <summary>
    /// nextGuideRefresh throttles guidance text updates. lastPinPlace remembers the last label
    /// written to the destination marker, so its text is rebuilt only on change.
    /// </summary>
    FarmerSupplies guideSupplies; FarmerWaterBucket guideBucket; WaterWell guideWell; WildChickenPopulation[] guidePopulations; Transform guideTarget; WildChickenAgent guideBird; float nextGuideRefresh; bool guideVisible; string lastPinPlace;
    /// <summary>
    /// pauseSubpage decides whether Esc goes back to the pause home screen or resumes. returnFailed
    /// is set when the scene load fails and is read back in Update.
    /// </summary>
    bool paused,pauseSubpage,returnFailed; VisualElement pauseOverlay,pauseCard; Label pauseMessage;
    Label marketWallet,strengthOffer,boxOffer,supplyStock; Button buyFeed,buyGrain;
    FarmerChickenCatching catcher; FarmerFarmInteraction interaction; FarmerStrength strength; FarmerShippingBox shipping;
    /// <summary>
    /// collect is later assigned the same button as packBox, so both names refer to one control.
    /// </summary>
    Label saleSummary,boxDetails,questTracker,questJournal,questHeading,questReward,questProgress; Button packBox,fewer,more,buyBox,freeBox;
    ChickenTruckSales truck; ChickenEnclosure[] pens; StrengthShop shop; UIDocument document; PanelSettings settings; Texture2D pointer;
    VisualElement root,overlay,sheet,content,pins,holdFill; Label wallet,power,actionKey,transport,prompt,toast,grip,title; Button dispatch;
    /// <summary>
    /// tab indexes into pens and birdIndex indexes into the selected pen's residents. nextScan and
    /// nextRefresh are unscaled-time deadlines, and feedbackUntil ends the shop message.
    /// </summary>
    int page,tab,birdIndex; float nextScan,nextRefresh,feedbackUntil; ChickenEnclosure selected;
    Label stock,details,estimate,note; VisualElement foodBar,waterBar,rangeBar; Button refillFood,refillWater,collect,buy,free; FarmChickenResident resident;
    /// <summary>
    /// GuidanceTitle returns an empty string until the guidance card has been built.
    /// </summary>
    public string GuidanceTitle => guideTitle?.text??""; public Transform GuidanceTarget => guideTarget;
    /// <summary>
    /// The guidance stylesheet is optional. This method has to run after the tracker box exists,
    /// because the resume button is added into legacyQuestPanel.
    /// </summary>
    void BuildFirstDayGuide(){var guidanceStyles=Resources.Load<StyleSheet>("MeltatixGuidance"); if(guidanceStyles)root.styleSheets.Add(guidanceStyles);
        // Five milestone dots are created, one for each first-day step, and styled later by step
        // index.
        firstDayCard=Box(root,"first-day-card");firstDayCard.pickingMode=PickingMode.Ignore;guideStep=Text(firstDayCard,"YOUR FIRST DAY","guide-eyebrow");var dots=Box(firstDayCard,"guide-milestones");for(int i=0;i<5;i++)guideDots[i]=Box(dots,"guide-milestone");
        guideTitle=Text(firstDayCard,"Welcome to your little farm","guide-title");guideBody=Text(firstDayCard,"","guide-body");guideKey=Text(firstDayCard,"","guide-key");
        // Hide guide stores the hidden flag on FarmQuests; the resume button created below clears
        // it.
        var row=Box(firstDayCard,"guide-actions");Button(row,"Journal",()=>OpenPage(3),"guide-button");Button(row,"Hide guide",()=>SetGuidance(true),"guide-button");
        resumeGuidance=Button(legacyQuestPanel,"Show guiding pins",()=>SetGuidance(false),"guide-button");
        destinationPin=Box(root,"guide-destination");destinationPin.pickingMode=PickingMode.Ignore;destinationText=Text(destinationPin,"","guide-destination-label");destinationArrow=Box(destinationPin,"guide-destination-arrow");
        // Draws a triangle through (2,2), (22,2) and (12,16). Because UI y grows downward, its tip
        // points down at rotation 0, and PositionGuidancePin rotates it toward off-screen targets.
        destinationArrow.generateVisualContent+=context=>{var p=context.painter2D;p.fillColor=new Color(1f,.85f,.52f);p.strokeColor=new Color(.15f,.21f,.16f);p.lineWidth=1.5f;p.BeginPath();p.MoveTo(new Vector2(2,2));p.LineTo(new Vector2(22,2));p.LineTo(new Vector2(12,16));p.ClosePath();p.Fill();p.Stroke();};
        // Card and marker start hidden. Setting nextGuideRefresh to 0 makes the next
        // UpdateFirstDayGuide resolve the text at once.
        destinationText.pickingMode=destinationArrow.pickingMode=PickingMode.Ignore;firstDayCard.style.display=destinationPin.style.display=DisplayStyle.None;nextGuideRefresh=0f;
    }
    /// <summary>
    /// The hidden flag is kept by FarmQuests and read back each frame, so this method only writes
    /// it and forces an immediate refresh.
    /// </summary>
    void SetGuidance(bool hidden){if(FarmQuests.Instance)FarmQuests.Instance.SetGuidanceHidden(hidden);nextGuideRefresh=0f;}
    /// <summary>
    /// Lookups run only when a cached reference is missing. Populations are searched again only
    /// while the array is null or empty, so Scan's two-second calls stay cheap once they are found.
    /// </summary>
    void ScanGuideSources(){if(!guideSupplies)guideSupplies=GetComponent<FarmerSupplies>();if(!guideBucket)guideBucket=GetComponent<FarmerWaterBucket>();if(!guideWell)guideWell=FindAnyObjectByType<WaterWell>();if(guidePopulations==null||guidePopulations.Length==0)guidePopulations=FindObjectsByType<WildChickenPopulation>();}
    void UpdateFirstDayGuide(){
        if(firstDayCard==null||root==null)return; var quests=FarmQuests.Instance;
        // Guidance waits until the catcher is enabled and the save system is active and not
        // loading, which keeps the card hidden during loading.
        bool ready=catcher&&catcher.enabled&&FarmSaveSystem.Active&&!FarmSaveSystem.Loading;
        // guideVisible means the player is on a first-day step (0 to 4) with guidance not hidden;
        // show also needs no page open, no pause and no scene transition.
        guideVisible=ready&&quests&&quests.Step<5&&!quests.GuidanceHidden;
        bool show=guideVisible&&page==0&&!paused&&!FarmSceneTransition.Busy;
        // The legacy panel follows guideVisible, not show. While a page is open during active
        // guidance, neither the card nor the tracker box appears.
        firstDayCard.style.display=show?DisplayStyle.Flex:DisplayStyle.None;legacyQuestPanel.style.display=guideVisible?DisplayStyle.None:DisplayStyle.Flex;
        // The Show guiding pins button appears only while first-day steps remain and the player
        // has hidden guidance.
        resumeGuidance.style.display=quests&&quests.Step<5&&quests.GuidanceHidden?DisplayStyle.Flex:DisplayStyle.None;
        if(!show){destinationPin.style.display=DisplayStyle.None;return;}
        // Text and dots are recomputed at most every 0.35 s. For example, Step 2 gives "3 / 5",
        // dots 0 and 1 marked done and dot 2 marked current. The marker position is still updated
        // every frame below.
        if(Time.unscaledTime>=nextGuideRefresh){nextGuideRefresh=Time.unscaledTime+.35f;ResolveGuidance(quests);guideStep.text="YOUR FIRST DAY  ·  "+(quests.Step+1)+" / 5";for(int i=0;i<5;i++){guideDots[i].EnableInClassList("guide-done",i<quests.Step);guideDots[i].EnableInClassList("guide-current",i==quests.Step);}}
        PositionGuidancePin();
    }
    /// <summary>
    /// Each guidance state goes through here. The place name is held in destinationName for the
    /// marker label, and a null target makes PositionGuidancePin hide the marker.
    /// </summary>
    void Guide(string heading,string body,string key,Transform target=null,string place="") {guideTitle.text=heading;guideBody.text=body;guideKey.text=key;guideTarget=target;destinationName=place;}
    /// <summary>
    /// Returns the nearest active pen by squared distance, or null. occupied skips empty pens and
    /// needsSpace skips pens at capacity.
    /// </summary>
    ChickenEnclosure GuidePen(bool occupied,bool needsSpace=false){ChickenEnclosure best=null;float bestDistance=float.MaxValue;if(pens==null)return null;foreach(var p in pens){if(!p||!p.isActiveAndEnabled||occupied&&p.Count==0)continue;if(needsSpace&&p.Count>=p.capacity)continue;float d=(p.transform.position-transform.position).sqrMagnitude;if(d<bestDistance){best=p;bestDistance=d;}}return best;}
    /// <summary>
    /// Points to the pen's entry transform when one is set, otherwise to the pen itself. A null pen
    /// gives null, which hides the marker.
    /// </summary>
    Transform Entrance(ChickenEnclosure pen)=>!pen?null:(pen.entry?pen.entry:pen.transform);
    void CatchGuide(bool forest,string heading=null){
        // A bird counts only if it is active, not yet caught, has an Owner, and its fierce flag
        // matches the requested area.
        bool Valid(WildChickenAgent p)=>p&&p.isActiveAndEnabled&&p.gameObject.activeInHierarchy&&!p.IsCaught&&p.Owner&&p.fierce==forest;
        // The current bird is kept until it becomes invalid or is more than 40 m away (1600 is 40
        // squared). A bird at 41 m gives 1681, so the nearest valid bird across matching
        // populations is searched again.
        if(!Valid(guideBird)||(guideBird.transform.position-transform.position).sqrMagnitude>1600f){guideBird=null;float bestDistance=float.MaxValue;if(guidePopulations!=null)foreach(var population in guidePopulations){if(!population||population.forestPopulation!=forest)continue;foreach(var bird in population.SaveBirds){if(!Valid(bird))continue;float d=(bird.transform.position-transform.position).sqrMagnitude;if(d<bestDistance){bestDistance=d;guideBird=bird;}}}}
        Guide(heading??(forest?"A wilder little friend":"Meet your first chicken"),forest?"Find a wild chicken on the forest island. They hop away: approach closely, then catch one. Shop grain can help.":"WASD to move, mouse to look. Follow the pin and get close to a chicken. If it hops away, keep following!","E  ·  Catch when close",guideBird?guideBird.transform:null,forest?"Wild chicken":"Chicken");
        // With no bird found, the target is null so the marker hides, and the body text is
        // replaced with the waiting message after Guide has set it.
        if(!guideBird)guideBody.text="The flock is replenishing. Explore the meadow while a new chicken arrives.";
    }
    /// <summary>
    /// Targets the nearest pen that still has room. If every pen is full, Entrance(null) yields no
    /// marker and the text suggests packing or releasing instead.
    /// </summary>
    void DepositGuide(){var pen=GuidePen(false,true);Guide("Give your chicken a home",pen?"Bring your chicken to the marked entrance. Hold F until the progress bar fills.":"Both homes are full. Open the handbook at an entrance to pack a box for delivery, or release a held chicken with Q.",pen?"Hold F  ·  3 seconds":"Q  ·  Release chicken",Entrance(pen),pen?pen.Label:"");}
    /// <summary>
    /// Checks run in priority order: box in hand, truck away, cargo waiting at the truck, a housed
    /// chicken ready to pack, and finally catching more. earningFeedMoney changes only the wording
    /// of the packing step.
    /// </summary>
    void DeliveryGuide(bool earningFeedMoney=false){if(shipping&&shipping.HasBox){Guide("A box for the road","Carry the chicken box to the parked truck and load it into the back.","L  ·  Load box",truck?truck.transform:null,"Delivery truck");return;}if(truck&&(truck.Delivering||truck.Returning)){Guide("Your flock is on its way","Take a breath and explore. Coins and delivery progress arrive when the truck returns.","Delivery in progress");return;}if(truck&&truck.cargo.Count>0){Guide("Send them on their journey","Stand beside the truck. Release the cursor with Tab, then choose Send delivery.","Tab  ·  Send delivery",truck.transform,"Delivery truck");return;}var pen=GuidePen(true);if(pen){Guide(earningFeedMoney?"A little feed money":"Pack your first shipment",earningFeedMoney?"You need 5 coins for feed. Pack a housed chicken in the handbook and deliver it to earn more.":"At the entrance, open H and choose how many chickens to pack. Deliver 3 in total: several trips are fine.","H  ·  Choose chickens and pack",Entrance(pen),pen.Label);return;}CatchGuide(false,"Gather a flock to deliver");}
    /// <summary>
    /// What the player is carrying overrides the quest step. Held chickens come first, then a box,
    /// bucket and feed sack, and only empty hands fall through to the step switch.
    /// </summary>
    void ResolveGuidance(FarmQuests quests){
        var housed=GuidePen(true);
        if(catcher.HeldCount>0){DepositGuide();return;}
        if(shipping&&shipping.HasBox){DeliveryGuide();return;}
        // On step 2 with water not done and a housed pen, a filled bucket (Fills above 0) points
        // to the pen entrance and an empty one to the well. In any other case the player is asked
        // to return the bucket.
        if(guideBucket&&guideBucket.Carrying){if(quests.Step==2&&!quests.WaterDone&&housed)Guide(guideBucket.Fills>0?"A drink for your flock":"Fill your bucket",guideBucket.Fills>0?"Carry the full bucket to the marked entrance. Close the handbook before pouring.":"Visit the well on the forest island to fill the empty bucket.",guideBucket.Fills>0?"R  ·  Pour water":"R  ·  Fill bucket",guideBucket.Fills>0?Entrance(housed):guideWell?guideWell.transform:null,guideBucket.Fills>0?"Water refill":"Water well");else Guide("Free your hands","Return the bucket to the well before catching, buying supplies, or packing chickens.","Q at well  ·  Return bucket",guideWell?guideWell.transform:null,"Water well");return;}
        // A carried sack points to a housed pen only while step 2's food task is open; otherwise
        // the text asks the player to stow it, with no marker.
        if(guideSupplies&&guideSupplies.Carrying){if(quests.Step==2&&!quests.FoodDone&&housed)Guide("Dinner is served","Take the sack to the marked entrance and pour fresh food for your housed chickens.","T  ·  Pour feed",Entrance(housed),"Food refill");else Guide("Put your sack away","Stow the feed sack to free your hands. You can shoulder it again with T when needed.","Q  ·  Stow sack");return;}
        // Only steps 0 to 4 reach this switch, because the card is not shown once Step reaches 5.
        switch(quests.Step){
            case 0:CatchGuide(false);break;
            case 1:CatchGuide(false,"A chicken slipped away");break;
            case 2:
                // Food and water tasks need an occupied pen, so the player is sent to catch and
                // house a chicken first.
                if(!housed){CatchGuide(false,"Bring a chicken home first");break;}
                if(!quests.FoodDone){
                    // With stored sacks, the player is sent to carry one. Without sacks and short
                    // of the feed price, the delivery guide explains how to earn coins; otherwise
                    // the player is sent to the shop.
                    if(guideSupplies&&guideSupplies.FeedSacks>0)Guide("Food for a happy flock","Shoulder a stored sack, then take it to the marked entrance. If food is full, wait for the chickens to eat a little.","T  ·  Carry, then pour at entrance",Entrance(housed),"Food refill");
                    else if(strength&&guideSupplies&&strength.coins<guideSupplies.feedPrice)DeliveryGuide(true);
                    else Guide("Visit the village shop","Buy one feed sack for 5 coins. Scattering grain is a separate item for catching chickens.","B at shop  ·  Buy feed sack",shop?shop.transform:null,"Village shop");
                }else Guide("Fresh water, too","Visit the well with empty hands. Take a full bucket, then bring it back to your chicken home.","R at well  ·  Take full bucket",guideWell?guideWell.transform:null,"Water well");
                break;
            case 3:DeliveryGuide();break;
            case 4:CatchGuide(true);break;
        }
    }
    /// <summary>
    /// The target point is lifted 1.2 units before projection. It counts as on screen only inside
    /// the central viewport box x 0.24 to 0.84 and y 0.25 to 0.82; anything outside switches the
    /// marker to edge-arrow mode.
    /// </summary>
    void PositionGuidancePin(){
        var camera=Camera.main;if(!guideTarget||!camera||!guideTarget.gameObject.activeInHierarchy){destinationPin.style.display=DisplayStyle.None;return;}
        // Until the root layout has a resolved size, the method returns without moving or hiding
        // the marker.
        var target=guideTarget.position;var label=destinationName;float w=root.resolvedStyle.width,h=root.resolvedStyle.height;if(w<1||h<1)return;
        var viewport=camera.WorldToViewportPoint(target+Vector3.up*1.2f);bool visible=viewport.z>0&&viewport.x>.24f&&viewport.x<.84f&&viewport.y>.25f&&viewport.y<.82f;
        float x=viewport.x*w,y=(1-viewport.y)*h;
        // Off screen, the target's camera-space direction is flipped in y for UI coordinates.
        // Behind the camera it is pushed downward, then placed on an ellipse centred at 0.55 width
        // and 0.5 height. A target straight left gives direction (-1,0), so x becomes 0.1 of the
        // width, y half the height, and the angle is 90.
        if(!visible){var local=camera.transform.InverseTransformPoint(target);var direction=new Vector2(local.x,-local.y);if(viewport.z<=0)direction.y=Mathf.Abs(direction.y)+1f;if(direction.sqrMagnitude<.01f)direction=Vector2.down;direction.Normalize();x=w*.55f+direction.x*w*.45f;y=h*.5f+direction.y*h*.4f;float angle=Mathf.Abs(direction.x)>Mathf.Abs(direction.y)?(direction.x<0?90:-90):(direction.y<0?180:0);destinationArrow.style.rotate=new Rotate(new Angle(angle));}
        else destinationArrow.style.rotate=new Rotate(new Angle(0));
        // Keep the marker inside a padded safe area.
        x=Mathf.Clamp(x,Mathf.Min(410,w*.34f),w-235);y=Mathf.Clamp(y,150,h-225);
        // Offsetting by 90 and 46 puts the marker's anchor at (x,y). The distance shown is
        // measured from the player to the target itself, not to the raised point, and rounded to
        // whole metres.
        destinationPin.style.left=x-90;destinationPin.style.top=y-46;destinationPin.style.display=DisplayStyle.Flex;int distance=Mathf.RoundToInt(Vector3.Distance(transform.position,target));
        // The label string is rebuilt only when the rounded distance or the place name changes.
        if(lastPinDistance!=distance||lastPinPlace!=label){destinationText.text=label+" · "+distance+" m";lastPinDistance=distance;lastPinPlace=label;}
    }
    /// <summary>
    /// Starting lastPinDistance at -1 forces the first label write.
    /// </summary>
    string destinationName="";int lastPinDistance=-1;
    /// <summary>
    /// The pause veil is the last child added in Build, so it draws above the page overlay. The
    /// card is left empty until a PauseHeading call fills it.
    /// </summary>
    void BuildPauseMenu(){root.styleSheets.Add(Resources.Load<StyleSheet>("MeltatixPause"));pauseOverlay=Box(root,"pause-veil");pauseOverlay.style.display=DisplayStyle.None;pauseCard=Box(pauseOverlay,"pause-card");}
    /// <summary>
    /// Pausing is refused during scene transitions and save loading. It closes any open page,
    /// stores the current time scale so resume can restore it, and frees the cursor.
    /// </summary>
    void PauseGame(){if(paused||FarmSceneTransition.Busy||FarmSaveSystem.Loading)return;OpenPage(0);previousTimeScale=Time.timeScale;paused=true;Time.timeScale=0;Cursor.lockState=CursorLockMode.None;Cursor.visible=true;pauseOverlay.style.display=DisplayStyle.Flex;PauseHome();}
    /// <summary>
    /// Restores the stored time scale rather than 1. It also flushes PlayerPrefs so slider changes
    /// persist, and returns at once when not paused, which lets OnDisable call it unconditionally.
    /// </summary>
    void ResumeGame(){if(!paused)return;paused=false;Time.timeScale=previousTimeScale;if(pauseOverlay!=null)pauseOverlay.style.display=DisplayStyle.None;PlayerPrefs.Save();}
    /// <summary>
    /// Clears the card, so each pause screen is rebuilt from scratch rather than toggled.
    /// </summary>
    void PauseHeading(string heading,string subtitle){pauseCard.Clear();Text(pauseCard,"CLUCKHEAVEN  /  FIELD BREAK","pause-eyebrow");Text(pauseCard,heading,"pause-title");Text(pauseCard,subtitle,"pause-copy");}
    /// <summary>
    /// Clearing pauseSubpage makes Esc resume from here. The note label is stored in pauseMessage
    /// so later errors can be written into it.
    /// </summary>
    void PauseHome(){pauseSubpage=false;PauseHeading("Take a little breather","Your farm is paused. Stay as long as you like.");Button(pauseCard,"Resume farming",ResumeGame,"pause-primary").Focus();Button(pauseCard,"Sound settings",PauseSettings);Button(pauseCard,"Save & return home",ConfirmReturnHome);pauseMessage=Text(pauseCard,"Esc to resume  ·  Tab controls the cursor in-game","pause-note");}
    /// <summary>
    /// As a subpage, Esc returns to the pause home. Master volume is applied directly and stored in
    /// PlayerPrefs, while the other two sliders hand their values to FarmAmbience.
    /// </summary>
    void PauseSettings(){pauseSubpage=true;PauseHeading("Sounds of the farm","Find your own cozy balance.");PauseSlider("Master volume",AudioListener.volume,value=>{AudioListener.volume=value;PlayerPrefs.SetFloat("Cluckheaven.Volume",value);});PauseSlider("Bird ambience",FarmAmbience.BirdVolume,FarmAmbience.SetBirdVolume);PauseSlider("Background music",FarmAmbience.MusicVolume,FarmAmbience.SetMusicVolume);Button(pauseCard,"Back",()=>{PlayerPrefs.Save();PauseHome();}).Focus();}
    /// <summary>
    /// The value is set in the initializer before the callback is registered, so building the
    /// slider does not call changed. Labels round to whole percent: 0.456 shows 46%.
    /// </summary>
    void PauseSlider(string caption,float value,System.Action<float> changed){var label=Text(pauseCard,caption+"  ·  "+Mathf.RoundToInt(value*100)+"%","pause-copy");var slider=new Slider(0,1,SliderDirection.Horizontal){value=value};slider.RegisterValueChangedCallback(evt=>{changed(evt.newValue);label.text=caption+"  ·  "+Mathf.RoundToInt(evt.newValue*100)+"%";});pauseCard.Add(slider);}
    /// <summary>
    /// A new empty note label replaces pauseMessage so ReturnHome can report problems on this
    /// screen.
    /// </summary>
    void ConfirmReturnHome(){pauseSubpage=true;PauseHeading("Heading home?","Save your farm and return to the title screen. You can continue later.");Button(pauseCard,"Stay on the farm",PauseHome,"pause-primary").Focus();Button(pauseCard,"Save & return home",ReturnHome);pauseMessage=Text(pauseCard,"","pause-note");}
    /// <summary>
    /// Checks that the scene is loadable and the save succeeds before leaving. It resumes first so
    /// the time scale is restored before loading. If Load returns false or reports failure later,
    /// returnFailed makes Update re-open the pause menu with a message.
    /// </summary>
    void ReturnHome(){if(!Application.CanStreamedLevelBeLoaded("HomeScreen")){pauseMessage.text="HomeScreen is missing from build settings. Stay here for now.";return;}if(!FarmSaveSystem.Instance||!FarmSaveSystem.Instance.SaveNow()){pauseMessage.text="Save failed. You are still on the farm; please try again.";return;}ResumeGame();if(!FarmSceneTransition.Load("HomeScreen",()=>returnFailed=true))returnFailed=true;}
    /// <summary>
    /// Builds the shop page inside content; RefreshPage calls it for page 2 and follows with
    /// UpdatePageValues to fill prices and button states.
    /// </summary>
    void BuildMarketShop() {
        title.text = "Village provisions";

        var awning = Box(content, "market-awning");
        awning.pickingMode = PickingMode.Ignore;
        // Twelve stripes alternate between two classes by even and odd index.
        for (int i = 0; i < 12; i++) Box(awning, i % 2 == 0 ? "awning-sage" : "awning-cream");

        var intro = Box(content, "market-intro");
        Text(intro, "Little upgrades. Happier farm days.", "market-tagline");
        var purse = Box(intro, "market-purse"); purse.Add(new SketchIcon("coin", 32, 32));
        marketWallet = Text(purse, "", "market-balance");

        var scroll = new ScrollView(ScrollViewMode.Vertical); scroll.AddToClassList("market-scroll");
        content.Add(scroll);
        var shelf = Box(scroll, "market-shelf");

        var strengthCard = MarketCard(shelf, "01 / FARMER", "A steadier grip", "strength", "Keep wriggly chickens safe in your hands for longer.");
        // details and note are shared with the care page. Because content is cleared on each page
        // change, only the labels of the page currently built receive updates.
        details = Text(strengthCard, "", "market-level"); strengthOffer = Text(strengthCard, "", "market-offer");
        buy = Button(strengthCard, "", () => Upgrade(false), "market-buy");

        var boxCard = MarketCard(shelf, "02 / DELIVERIES", "Room for the flock", "truck", "Pack more chickens into each box for your next delivery.");
        boxDetails = Text(boxCard, "", "market-level"); boxOffer = Text(boxCard, "", "market-offer");
        buyBox = Button(boxCard, "", () => UpgradeShipping(false), "market-buy");

        var supplyCard = MarketCard(shelf, "03 / CHICKEN CARE", "Fresh feed sack", "food", "One sack fills the farm or cage. Carry it on your shoulder; T at the entrance pours it.");
        buyFeed = Button(supplyCard, "", () => PurchaseSupply(true), "market-buy");

        var grainCard = MarketCard(shelf, "04 / WILD CHICKENS", "Scattering grain", "food", "G tosses a handful onto clear ground. Nearby chickens stop to snack — a chance to catch them!");
        buyGrain = Button(grainCard, "", () => PurchaseSupply(false), "market-buy");
        // The two supply cards are created last but moved to positions 0 and 1. The shelf then
        // shows feed, grain, strength and box upgrades in that order.
        supplyCard.RemoveFromHierarchy(); grainCard.RemoveFromHierarchy();
        shelf.Insert(0, supplyCard); shelf.Insert(1, grainCard);
        supplyStock = Text(content, "", "market-note");

        var testing = new Foldout { text = "Developer testing", value = false }; testing.AddToClassList("market-testing");
        // The developer foldout appears only when the shop allows free test upgrades;
        // UpdatePageValues applies the same check to each test button.
        testing.style.display = shop && shop.allowFreeTestUpgrade ? DisplayStyle.Flex : DisplayStyle.None;
        scroll.Add(testing);
        free = Button(testing, "TEST · Free strength upgrade", () => Upgrade(true), "quiet");
        freeBox = Button(testing, "TEST · Free box upgrade", () => UpgradeShipping(true), "quiet");
        note = Text(content, "", "market-note");
        Text(content, "Earn coins when the delivery truck returns.   •   B / Esc to close", "market-footer");
    }

    /// <summary>
    /// Every shop card gets the same category, art, name and description layout; callers append
    /// their own labels and buttons to the returned card.
    /// </summary>
    VisualElement MarketCard(VisualElement parent, string category, string name, string icon, string description) {
        var card = Box(parent, "market-card");
        Text(card, category, "market-category");
        var art = Box(card, "market-art"); art.Add(new SketchIcon(icon, 108, 90));
        Text(card, name, "market-name");
        Text(card, description, "market-description");
        return card;
    }

    /// <summary>
    /// Supply buttons need free hands, nearness to the shop and enough coins. Feed also caps stock
    /// at 99 sacks, and grain stays at or below 999 throws: with a pack size of 10, 989 throws is
    /// allowed and 990 is not.
    /// </summary>
    void UpdateMarketShop() {
        var supplies = GetComponent<FarmerSupplies>();
        if (supplies) {
            buyFeed.text = "Buy sack · " + supplies.feedPrice + " coins";
            buyGrain.text = "Buy " + supplies.grainPackSize + " throws · " + supplies.grainPrice + " coins";
            buyFeed.SetEnabled(supplies.CanBuySupplies && NearShop() && strength.coins >= supplies.feedPrice && supplies.FeedSacks < 99);
            buyGrain.SetEnabled(supplies.CanBuySupplies && NearShop() && strength.coins >= supplies.grainPrice && supplies.GrainThrows <= 999 - supplies.grainPackSize);
            supplyStock.text = "Your supplies: " + supplies.FeedSacks + " feed sacks  ·  " + supplies.GrainThrows + " grain throws" + (supplies.CanBuySupplies ? "" : "\nFree your hands before buying supplies.");
        } else { buyFeed.SetEnabled(false); buyGrain.SetEnabled(false); }

        marketWallet.text = strength.coins + " coins";
        // Box level runs from 0 to 2. The next box size is 5 at level 0 and 8 at level 1, matching
        // the 3, 5, 8 progression shown on the card.
        bool atMaxLevel = strength.level >= strength.maxLevel, atMaxBox = strength.boxLevel >= 2;
        // The shortfall is the cost minus coins; for example 30 coins against a cost of 50 shows
        // "Need 20 more coins".
        strengthOffer.text = atMaxLevel ? "Fully upgraded — lovely work!" : "Next: strength level " + (strength.level + 1) + (strength.coins < strength.UpgradeCost ? "  ·  Need " + (strength.UpgradeCost - strength.coins) + " more coins" : "  ·  Ready to upgrade");
        boxOffer.text = atMaxBox ? "Your biggest box is ready!" : "Next: " + (strength.boxLevel == 0 ? 5 : 8) + " chickens per box" + (strength.coins < strength.BoxUpgradeCost ? "  ·  Need " + (strength.BoxUpgradeCost - strength.coins) + " more coins" : "  ·  Ready to upgrade");
        // Purchase and upgrade messages replace the default hint until feedbackUntil passes.
        note.text = Time.unscaledTime < feedbackUntil ? feedback : "Choose an upgrade for your next day on the farm.";
    }
    /// <summary>
    /// A missing supplies component counts as a failed purchase. Either result is shown for 5
    /// seconds, and page values are refreshed at once.
    /// </summary>
    void PurchaseSupply(bool feed){var supplies=GetComponent<FarmerSupplies>();bool bought=supplies&&(feed?supplies.BuyFeed():supplies.BuyGrain());feedback=bought?(feed?"Feed sack bought! T to carry / pour; Q to stow.":"Grain bought! G to scatter with empty hands."):"Not enough coins, supplies full, or too far from the shop.";feedbackUntil=Time.unscaledTime+5;UpdatePageValues();}
    public static MeltatixHUD Instance{get;private set;}
    /// <summary>
    /// Active also needs the instance to be enabled, so a disabled HUD is not reported as present.
    /// </summary>
    public static bool Active=>Instance&&Instance.isActiveAndEnabled;
    /// <summary>
    /// Modal is true during any scene transition, or while this HUD has a page open or is paused;
    /// UpdateHudInput uses it to block HUD controls.
    /// </summary>
    public static bool Modal=>FarmSceneTransition.Busy||(Active&&(Instance.page!=0||Instance.paused));
    public int CurrentPage=>page;
    /// <summary>
    /// Component references are cached here, so the HUD expects the catcher, strength, shipping and
    /// interaction components on the same GameObject.
    /// </summary>
    void OnEnable(){Instance=this; catcher=GetComponent<FarmerChickenCatching>(); strength=GetComponent<FarmerStrength>(); shipping=GetComponent<FarmerShippingBox>(); interaction=GetComponent<FarmerFarmInteraction>();
        // Panel settings are created at runtime and scale against 1600 by 900, with match 0.5
        // weighing width and height equally.
        settings=ScriptableObject.CreateInstance<PanelSettings>(); settings.scaleMode=PanelScaleMode.ScaleWithScreenSize; settings.referenceResolution=new Vector2Int(1600,900); settings.screenMatchMode=PanelScreenMatchMode.MatchWidthOrHeight; settings.match=.5f;
        // An existing UIDocument is reused; otherwise one is added, and it is pointed at the new
        // settings.
        settings.themeStyleSheet=Resources.Load<ThemeStyleSheet>("MeltatixTheme"); document=GetComponent<UIDocument>(); if(!document)document=gameObject.AddComponent<UIDocument>(); document.panelSettings=settings;
        // The cursor texture is created here and destroyed in OnDisable. Scan runs before Refresh
        // because Refresh reads the pens array without a null check.
        document.sortingOrder=100; pointer=SketchCursor.Create(); Cursor.SetCursor(pointer,SketchCursor.Hotspot,CursorMode.Auto); Build(); Scan(); Refresh();}
    /// <summary>
    /// Resumes first so a disabled HUD never leaves time frozen. The settings asset and cursor
    /// texture created in OnEnable are destroyed and the system cursor is restored.
    /// </summary>
    void OnDisable(){ResumeGame();page=0;if(Instance==this)Instance=null;if(document){document.rootVisualElement?.Clear();document.panelSettings=null;}if(settings)Destroy(settings);Cursor.SetCursor(null,Vector2.zero,CursorMode.Auto);if(pointer)Destroy(pointer);}
    VisualElement Box(VisualElement parent,string cls="") {var e=new VisualElement();if(cls!="")e.AddToClassList(cls);parent.Add(e);return e;}
    Label Text(VisualElement parent,string text,string cls="") {var e=new Label(text);if(cls!="")e.AddToClassList(cls);parent.Add(e);return e;}
    /// <summary>
    /// Each click handler checks enabledInHierarchy, so a button disabled directly or through a
    /// parent does nothing; a click sound plays before the action.
    /// </summary>
    Button Button(VisualElement parent,string text,System.Action action,string cls="") {var b=new Button(){text=text };b.style.cursor=new UnityEngine.UIElements.Cursor{texture=pointer,hotspot=SketchCursor.Hotspot};b.clicked+=()=>{if(b.enabledInHierarchy){FarmSfx.UI("click");action();}};if(cls!="")b.AddToClassList(cls);parent.Add(b);return b;}
    /// <summary>
    /// Clearing the pin caches and hudInputBlocked matches the fresh element tree: pins are
    /// recreated and input blocking is reapplied on the next LateUpdate. The root ignores picking,
    /// and the font is optional.
    /// </summary>
    void Build(){hudInputBlocked=null;pinButtons.Clear();pinLabels.Clear();pinLevels.Clear();visiblePins.Clear();root=document.rootVisualElement;root.Clear();root.style.cursor=new UnityEngine.UIElements.Cursor{texture=pointer,hotspot=SketchCursor.Hotspot};root.styleSheets.Add(Resources.Load<StyleSheet>("MeltatixUI"));var shopStyles=Resources.Load<StyleSheet>("MeltatixShop");if(shopStyles)root.styleSheets.Add(shopStyles);var font=Resources.Load<Font>("Kalam-Regular");if(font)root.style.unityFontDefinition=FontDefinition.FromFont(font);root.pickingMode=PickingMode.Ignore;root.AddToClassList("hud");
        var top=Box(root,"top");top.Add(new SketchIcon("coin",48,48));wallet=Text(top,"","wallet");Text(top,"|","divider");top.Add(new SketchIcon("strength",46,46));power=Text(top,"","wallet");
        // The book button toggles the care page.
        var book=Button(root,"",()=>OpenPage(page==1?0:1),"book");book.tooltip="Chicken care handbook (H)";var row=Box(book,"row");row.Add(new SketchIcon("book",86,74));Text(row,"H","key");Text(book,"Chicken care","caption");
        // Dispatch works only while the player is near the truck; the HUD refreshes immediately
        // afterwards.
        var t=Box(root,"truck");t.Add(new SketchIcon("truck",62,52));transport=Text(t,"","body");dispatch=Button(t,"Send delivery →",()=>{if(truck&&truck.Near(transform))truck.Dispatch();Refresh();},"hud-button");
        var tracker=Box(root,"");
        tracker.style.position=Position.Absolute;tracker.style.left=24;tracker.style.top=120;tracker.style.width=290;tracker.style.paddingLeft=12;tracker.style.paddingRight=12;tracker.style.paddingTop=8;tracker.style.paddingBottom=8;tracker.style.backgroundColor=new Color(.13f,.19f,.13f,.85f);
        questTracker=Text(tracker,"First Day at Cluckheaven","body");questTracker.style.whiteSpace=WhiteSpace.Normal;questTracker.style.color=new Color(1,.95f,.8f);
        // The tracker box becomes legacyQuestPanel, which BuildFirstDayGuide needs; that is why
        // the guide is built after this line.
        tracker.AddToClassList("quest-tracker-panel");legacyQuestPanel=tracker;questTracker.AddToClassList("quest-tracker-text");Button(tracker,"Open quest journal →",()=>OpenPage(3),"quest-journal-button");
        // Hide tips only hides this box for the current build; Build recreates it visible.
        var guide=Box(root,"guide");var r=Box(guide,"row");var keys=Box(r,"keys");Text(keys,"W","key");var keyRow=Box(keys,"row");foreach(var k in new[]{"A","S","D"})Text(keyRow,k,"key");Text(keys,"Move","caption");Text(r,"|","divider");var mouse=Box(r,"keys");mouse.Add(new SketchIcon("mouse",76,76));Text(mouse,"Mouse · Look","caption");var runRow=Box(guide,"run-row");Text(runRow,"Shift","key");Text(runRow,"Run","caption");Button(runRow,"Hide tips",()=>guide.style.display=DisplayStyle.None,"hud-button");Text(guide,"Tab · Cursor / look   Esc · Pause","small");
        // holdFill is resized every frame in Update from the interaction's hold progress.
        var bottom=Box(root,"bottom");actionKey=Text(bottom,"E","key");prompt=Text(bottom,"","body");grip=Text(bottom,"","small");var bar=Box(bottom,"track");holdFill=Box(bar,"fill");
        toast=Text(root,"","toast");
        pins=Box(root,"pins");pins.pickingMode=PickingMode.Ignore;
        BuildFirstDayGuide();
        // The overlay is added after the pins and guide so pages draw above them, and
        // BuildPauseMenu runs last so its veil sits above everything.
        overlay=Box(root,"overlay");sheet=Box(overlay,"sheet");var head=Box(sheet,"row");title=Text(head,"Chicken care","title");Button(head,"Close  ×",()=>OpenPage(0),"quiet");content=Box(sheet,"menu-content");
        overlay.style.display=DisplayStyle.None;BuildPauseMenu();}
    /// <summary>
    /// Ordering pens by housing type keeps tab order stable across the two-second rescans, since
    /// tab is an index into this array.
    /// </summary>
    void Scan(){ScanGuideSources();pens=FindObjectsByType<ChickenEnclosure>().OrderBy(p=>p.housing).ToArray();truck=FindAnyObjectByType<ChickenTruckSales>();shop=FindAnyObjectByType<StrengthShop>();}
    /// <summary>
    /// Requests are ignored while paused or during transitions, and forced to 0 when the catcher is
    /// missing or disabled. Opening the care page selects the pen whose entrance the player is
    /// standing at. Closing a page does not relock the cursor here.
    /// </summary>
    public void OpenPage(int value){if(paused||FarmSceneTransition.Busy)return;if(!catcher||!catcher.enabled)value=0;page=value;feedback="";
        if(page == 1){var near=pens.FirstOrDefault(p=>p&&p.NearEntrance(transform));if(near)tab=System.Array.IndexOf(pens,near);}overlay.style.display=page==0?DisplayStyle.None:DisplayStyle.Flex;if(page!=0){Cursor.lockState=CursorLockMode.None;Cursor.visible=true;}RefreshPage();}
    /// <summary>
    /// A failed return home is reported only after the transition finishes, by re-pausing with a
    /// message. With the catcher disabled the whole HUD hides and any open page is closed.
    /// </summary>
    void Update(){if(!catcher||root==null)return;if(returnFailed&&!FarmSceneTransition.Busy){returnFailed=false;PauseGame();PauseHome();pauseMessage.text="Could not open the home screen. Your farm was saved.";}bool hud=catcher.enabled;root.style.display=hud?DisplayStyle.Flex:DisplayStyle.None;if(!hud){if(page!=0)OpenPage(0);return;}
        // Rescanning picks up enclosures, trucks and shops that appear or vanish after OnEnable.
        if(Time.unscaledTime>=nextScan){nextScan=Time.unscaledTime+2f;Scan();}
        var keyboard=Keyboard.current;if(keyboard!=null){
            // Esc works in priority order: subpage to pause home, pause home to resume, open page
            // to close, otherwise pause. The return stops H or B acting in the same frame.
            if(keyboard.escapeKey.wasPressedThisFrame){if(paused){if(pauseSubpage)PauseHome();else ResumeGame();}else if(page!=0)OpenPage(0);else PauseGame();return;}
            if(paused||FarmSceneTransition.Busy)return;
            // B toggles the shop only near it, and H toggles the handbook, switching away from any
            // other page.
            if(keyboard.hKey.wasPressedThisFrame)OpenPage(page==1?0:1); else if(keyboard.bKey.wasPressedThisFrame&&NearShop())OpenPage(page==2?0:2);
        }
        // Walking out of range closes the shop.
        if(page==2&&!NearShop())OpenPage(0);
        if(Time.unscaledTime>=nextRefresh){nextRefresh=Time.unscaledTime+.25f;Refresh();}
        holdFill.style.width=Length.Percent(interaction?interaction.HoldProgress*100:0);holdFill.parent.style.display=interaction&&interaction.HoldProgress>0?DisplayStyle.Flex:DisplayStyle.None;}
    /// <summary>
    /// Requires both the shop and the strength component, so every purchase path that checks
    /// nearness also has strength available.
    /// </summary>
    bool NearShop()=>shop&&strength&&Vector3.Distance(transform.position,shop.transform.position)<shop.useDistance;
    void Refresh(){
        if(questTracker!=null)questTracker.text=FarmQuests.Instance?FarmQuests.Instance.Tracker:"First Day at Cluckheaven";
        wallet.text=(strength?strength.coins:0).ToString();power.text=(strength?strength.level:1).ToString();
        // A parked truck shows cargo against capacity, plus pending coins when loaded. Dispatch is
        // visible near a parked truck and enabled only with cargo and a route driver whose route
        // length is at least 1.
        if(truck){transport.text=truck.Phase==ChickenTruckSales.DeliveryPhase.Loading?"Parked · "+truck.cargo.Count+"/"+truck.capacity+(truck.cargo.Count>0?"\n"+truck.QuotedTotal+" coins pending":""):truck.Returning?"Returning home":"Delivering…";transport.tooltip=truck.Status;dispatch.style.display=truck.Near(transform)&&!truck.Delivering&&!truck.Returning?DisplayStyle.Flex:DisplayStyle.None;var route=truck.GetComponent<TruckRouteDriver>();dispatch.SetEnabled(truck.cargo.Count>0&&route&&route.route&&route.route.Length>=1f);}else{transport.text="Truck unavailable";dispatch.style.display=DisplayStyle.None;}
        // Near a pen the key is F when holding chickens and the pen has room, otherwise H. Away
        // from pens the key is L near the truck, B near the shop, and E by default.
        var pen=pens.FirstOrDefault(p=>p&&p.NearEntrance(transform));actionKey.text=pen?(catcher.HeldCount>0&&pen.Count<pen.capacity?"F":"H"):(truck&&truck.Near(transform)?"L":(NearShop()?"B":"E"));
        prompt.text=pen?(pen.Count>=pen.capacity?"Enclosure full · Chicken care":(catcher.HeldCount>0?"Hold · Place chickens":"Chicken care")):(truck&&truck.Near(transform)?"Load chicken box":(NearShop()?"Feed, grain & upgrades":(shipping&&shipping.HasBox?"Take the box to the truck":"Catch chicken")));
    // Escape shows the larger progress of the two held slots as a percent, for example 0.42 and
    // 0.7 show 70%.
    grip.text=catcher.HeldCount>0?catcher.HeldCount+"/2 carried  ·  Q release\nEscape "+Mathf.RoundToInt(Mathf.Max(catcher.EscapeProgress(0),catcher.EscapeProgress(1))*100)+"%":"0/2 carried";
    toast.text=catcher.CurrentMessage;
        // Later writes in this method override earlier ones, so a carried box replaces the grip
        // and toast text. Quest toasts, bucket hints and supply state are applied after it and win
        // in turn.
        if(shipping&&shipping.HasBox){grip.text="Box · "+shipping.Carried.cargo.Count+" chickens  ·  L at truck\nQ at original enclosure to unpack";toast.text=shipping.Message;}
    if(FarmQuests.Instance&&!string.IsNullOrEmpty(FarmQuests.Instance.Toast))toast.text=FarmQuests.Instance.Toast;
        var bucket=GetComponent<FarmerWaterBucket>();
        if(bucket){if(bucket.Carrying)grip.text=bucket.Fills>0?"Water bucket · Full":"Water bucket · Empty";if(!string.IsNullOrEmpty(bucket.Hint)){prompt.text=bucket.Hint;actionKey.text="R";}}
        // The toast's visibility is set from its text here, but a supply message below can still
        // force it visible.
        toast.style.display=string.IsNullOrEmpty(toast.text)?DisplayStyle.None:DisplayStyle.Flex;
        var supply=GetComponent<FarmerSupplies>();
        // The grain and sack summary appears only when nothing is carried: no box, bucket,
        // chickens or sack.
        if(supply){if(supply.Carrying){grip.text="Feed sacks · "+supply.FeedSacks;prompt.text=supply.Hint;actionKey.text="T";}else if(!shipping.HasBox&&!bucket.Carrying&&catcher.HeldCount==0){grip.text="Grain: "+supply.GrainThrows+" · G scatter   |   Feed sacks: "+supply.FeedSacks+" · T carry";}if(!string.IsNullOrEmpty(supply.Message)){toast.text=supply.Message;toast.style.display=DisplayStyle.Flex;}}
        // Open pages update at the same 0.25 s rate as the HUD.
        if(page!=0)UpdatePageValues();}
    /// <summary>
    /// Pins are cached per pen and panel (0 food, 1 water). pinLabels and pinLevels remember each
    /// pin's caption and last drawn state, and visiblePins collects the pins placed this frame.
    /// </summary>
    readonly Dictionary<(ChickenEnclosure pen,int panel),Button> pinButtons=new();readonly Dictionary<Button,Label> pinLabels=new();readonly Dictionary<Button,int> pinLevels=new();readonly HashSet<Button> visiblePins=new();
    /// <summary>
    /// Page contents are always rebuilt rather than patched. The sheet class switches between book
    /// and shop styling.
    /// </summary>
    void RefreshPage(){content.Clear();if(page==0)return;sheet.EnableInClassList("book-sheet",page==1||page==3);sheet.EnableInClassList("shop-sheet",page==2);
        // The fieldbook ribbons and stitches hang off the sheet, not content, so they are found by
        // name and removed before being rebuilt.
        sheet.Q("fieldbook-tabs")?.RemoveFromHierarchy();sheet.Q("fieldbook-stitches")?.RemoveFromHierarchy();
        if(page==1||page==3)BuildFieldbookCover();
        if(page==3){BuildQuestJournal();return;}title.text=page==1?"Chicken care":"Village shop";
        if(page==2){BuildMarketShop();UpdatePageValues();return;}
        // The book spread has two scrolling pages with a non-interactive spine between them.
        var spread=Box(content,"book-spread");var left=Box(spread,"book-page");left.AddToClassList("left-page");var leftScroll=new ScrollView();leftScroll.AddToClassList("page-scroll");left.Add(leftScroll);Text(left,"—  01  —","page-number");var spine=Box(spread,"book-spine");spine.pickingMode=PickingMode.Ignore;var right=Box(spread,"book-page");right.AddToClassList("right-page");var rightScroll=new ScrollView();rightScroll.AddToClassList("page-scroll");right.Add(rightScroll);Text(right,"—  02  —","page-number");
        Text(leftScroll,"FIELD NOTES / HOUSING","eyebrow");Text(leftScroll,"A happy home","page-heading");
        // Choosing a housing tab resets birdIndex to 0, since resident indices differ per pen.
        var row=Box(leftScroll,"row");row.AddToClassList("bookmark-tabs");for(int i=0;i<pens.Length;i++){int index=i;var housingTab=Button(row,pens[i].housing==ChickenEnclosure.Housing.OpenPen?"Open pen":"Covered cage",()=>{tab=index;birdIndex=0;RefreshPage();});if(i==tab)housingTab.AddToClassList("selected");}
        if(pens.Length==0){Text(leftScroll,"No chicken housing is available yet.","body");selected=null;return;}
        // tab is clamped because a rescan can shrink the pens array.
        tab=Mathf.Clamp(tab,0,pens.Length-1);selected=pens[tab];stock=Text(leftScroll,"","subtitle");
        // Refill only acts at the entrance. UpdatePageValues also disables the button unless a
        // sack is carried and food is below full.
        var food=Box(leftScroll,"row");food.Add(new SketchIcon("food",36,40));Text(food,"Food","body");foodBar=Bar(food);refillFood=Button(food,"Refill",()=>{if(selected&&selected.NearEntrance(transform))selected.RefillFeed();UpdatePageValues();});
        var water=Box(leftScroll,"row");water.Add(new SketchIcon("water",36,40));Text(water,"Water","body");waterBar=Bar(water);waterBar.AddToClassList("water");refillWater=Button(water,"Refill",()=>{if(selected&&selected.NearEntrance(transform))selected.RefillWater();UpdatePageValues();});
        Text(leftScroll,selected.housing==ChickenEnclosure.Housing.OpenPen?"Room to roam. Good care gradually earns free-range status.":"Compact shelter. Well-cared-for caged chickens can still reach Premium quality.","small");
        note=Text(leftScroll,"","margin-note");
        Text(rightScroll,"FIELD NOTES / YOUR FLOCK","eyebrow");Text(rightScroll,"Feathered friends","page-heading");
        // Residents are sorted by name so the chicken pager keeps a stable order.
        var residents=FindObjectsByType<FarmChickenResident>().Where(r=>r.Home==selected).OrderBy(r=>r.name).ToArray();
        // Quantity has a floor of 1 here, and its upper bound is applied in UpdatePageValues.
        // Successful packing closes the book. The pager wraps: with 3 residents, ‹ from index 0
        // gives (0+2)%3 = 2.
        var sale=Box(rightScroll,"card");if(residents.Length>0){Text(sale,"PACK A SHIPMENT","eyebrow");var sizeRow=Box(sale,"row");fewer=Button(sizeRow,"−",()=>{saleQuantity=Mathf.Max(1,saleQuantity-1);UpdatePageValues();});saleSummary=Text(sizeRow,"","body");more=Button(sizeRow,"+",()=>{saleQuantity++;UpdatePageValues();});packBox=Button(sale,"Pack box",()=>{if(shipping&&shipping.Pack(selected,saleQuantity,truck))OpenPage(0);else UpdatePageValues();});collect=packBox;Text(sale,"Best-value birds selected first. Price locks when packed. Closing this book changes nothing.","small");birdIndex=Mathf.Clamp(birdIndex,0,residents.Length-1);resident=residents[birdIndex];var birdPager=Box(sale,"row");Button(birdPager,"‹",()=>{birdIndex=(birdIndex+residents.Length-1)%residents.Length;RefreshPage();});Text(birdPager,"Chicken "+(birdIndex+1)+" of "+residents.Length,"subtitle");Button(birdPager,"›",()=>{birdIndex=(birdIndex+1)%residents.Length;RefreshPage();});details=Text(sale,"","body");estimate=Text(sale,"","subtitle");Text(sale,"Free-range care","small");rangeBar=Bar(sale);}else{resident=null;sale.Add(new SketchIcon("book",92,78));Text(sale,"Your flock starts here","subtitle");Text(sale,"Catch a wild chicken with E, then hold F at this enclosure for 3 seconds to place it inside.","body");}
        Text(rightScroll,"CARE → LOAD → DELIVER","eyebrow");
        Text(rightScroll,"Choose a quantity, carry the box, then load at the truck with L. Coins arrive only when the delivery truck returns.","small");UpdatePageValues();}
    /// <summary>
    /// Returns the inner fill element, whose width is later set as a percent of the growing track.
    /// </summary>
    VisualElement Bar(VisualElement parent)
    {
        var track = Box(parent, "track");
        track.style.flexGrow = 1;
        return Box(track, "fill");
    }
    /// <summary>
    /// Requires nearness to the shop. Free test upgrades also need the shop's test flag; shop is
    /// non-null because NearShop passed. The result message shows for 4 seconds.
    /// </summary>
    void Upgrade(bool test){if(!NearShop()||!strength||(test&&!shop.allowFreeTestUpgrade))return;feedback=strength.Upgrade(test)?"Strength upgraded!" : "Not enough coins, or already at maximum strength.";feedbackUntil=Time.unscaledTime+4;UpdatePageValues();}
    /// <summary>
    /// Same gating and feedback timing as Upgrade, applied to box capacity.
    /// </summary>
    void UpgradeShipping(bool test){if(!NearShop()||!strength||(test&&!shop.allowFreeTestUpgrade))return;feedback=strength.UpgradeBox(test)?"Box upgraded to "+strength.BoxCapacity+" chickens!":"Not enough coins, or box already at maximum.";feedbackUntil=Time.unscaledTime+4;UpdatePageValues();}
    /// <summary>
    /// The cover elements are named so RefreshPage can find and remove them before rebuilding the
    /// book.
    /// </summary>
    void BuildFieldbookCover()
    {
        var stitches = Box(sheet, "fieldbook-stitches");
        stitches.name = "fieldbook-stitches";
        stitches.pickingMode = PickingMode.Ignore;
        for (int i = 0; i < 16; i++)
            foreach (bool right in new[] { false, true })
            {
                var stitch = Box(stitches, "cover-stitch");
                stitch.pickingMode = PickingMode.Ignore;
                // Sixteen rows are spaced 5.6 percent apart from 6 percent, so the last row sits
                // at 6 + 15 × 5.6 = 90 percent.
                stitch.style.top = Length.Percent(6 + i * 5.6f);
                if (right) stitch.style.right = 4;
                else stitch.style.left = 4;
            }
        var ribbons = Box(sheet, "fieldbook-tabs");
        ribbons.name = "fieldbook-tabs";
        var careTab = Button(ribbons, "CARE", () => OpenPage(1), "ribbon-tab");
        careTab.AddToClassList("ribbon-sage");
        // The active ribbon is marked from the current page at build time; switching pages
        // rebuilds it.
        careTab.EnableInClassList("ribbon-active", page == 1);
        var questsTab = Button(ribbons, "QUESTS", () => OpenPage(3), "ribbon-tab");
        questsTab.AddToClassList("ribbon-honey");
        questsTab.EnableInClassList("ribbon-active", page == 3);
        careTab.tooltip = "Housing, food, water and your flock";
        questsTab.tooltip = "Your First Day quest journal";
    }

    void BuildQuestJournal()
    {
        title.text = "Field journal";
        var spread = Box(content, "book-spread");
        var left = Box(spread, "book-page");
        left.AddToClassList("left-page");
        Text(left, "YOUR FIRST CHAPTER", "eyebrow");
        Text(left, "A little farm,\na fresh start", "page-heading");
        var scroll = new ScrollView();
        scroll.AddToClassList("page-scroll");
        left.Add(scroll);
        for (int i = 0; i < 5; i++)
        {
            // Cards and status labels are kept in arrays so UpdateQuestJournal can restyle them
            // without rebuilding.
            var card = questCards[i] = Box(scroll, "quest-card");
            questStatuses[i] = Text(card, "", "quest-status");
            Text(card, (i + 1).ToString("00") + "  " + FarmQuests.Titles[i], "quest-name");
        }
        Text(left, "CLUCKHEAVEN  /  FIRST DAY", "page-number");
        Box(spread, "book-spine");
        var right = Box(spread, "book-page");
        right.AddToClassList("right-page");
        var rightScroll = new ScrollView();
        rightScroll.AddToClassList("page-scroll");
        right.Add(rightScroll);
        Text(rightScroll, "ONE SMALL STEP AT A TIME", "eyebrow");
        questHeading = Text(rightScroll, "", "page-heading");
        questJournal = Text(rightScroll, "", "quest-description");
        questProgress = Text(rightScroll, "", "margin-note");
        questReward = Text(rightScroll, "", "quest-reward");
        Text(rightScroll, "Rewards arrive automatically. Your journal is saved with your farm.", "quest-footnote");
        Button(right, "Open chicken care →", () => OpenPage(1), "quiet");
        Text(right, "FIELD NOTES  /  QUESTS", "page-number");
        // Fills the journal immediately so it does not show empty labels until the next refresh.
        UpdateQuestJournal();
    }

    void UpdateQuestJournal()
    {
        var quests = FarmQuests.Instance;
        // Without a quest system, step 0 is treated as current.
        int current = quests ? quests.Step : 0;
        for (int i = 0; i < 5; i++)
            if (questCards[i] != null)
            {
                questCards[i].EnableInClassList("quest-current", i == current);
                questCards[i].EnableInClassList("quest-complete", i < current);
                // With current 2, cards 0 and 1 show completed with their rewards, card 2 is in
                // progress, and cards 3 and 4 are locked. A current value of 5 marks every card
                // completed.
                questStatuses[i].text = i < current ? "COMPLETED · +" + FarmQuests.Rewards[i] + " coins received" : i == current ? "IN PROGRESS · QUEST " + (i + 1) + " OF 5" : "LOCKED · Finish the previous quest";
            }
        // Only the status cards may exist before the right page is built, so the heading check
        // guards the remaining labels.
        if (questHeading == null) return;
        questHeading.text = current < 5 ? FarmQuests.Titles[current] : "A lovely first day!";
        questJournal.text = current < 5 ? FarmQuests.Instructions[current] : "Your first chapter is complete. Keep caring for your flock, explore the forest, and grow your farm at your own pace.";
        questProgress.text = quests ? quests.CompletionSummary + (string.IsNullOrEmpty(quests.ObjectiveProgress) ? "" : "\n\n" + quests.ObjectiveProgress) : "0 of 5 quests completed";
        questReward.text = current < 5 ? "REWARD  ·  " + FarmQuests.Rewards[current] + " coins" : "ALL REWARDS RECEIVED  ·  55 coins";
    }

    /// <summary>
    /// The shop branch fills strength and box upgrade values. A free upgrade is enabled only below
    /// the maximum, and the paid buttons also need nearness and enough coins.
    /// </summary>
    void UpdatePageValues(){if (page==3){UpdateQuestJournal();return;}if(page==2){details.text="Strength "+strength.level+" / "+strength.maxLevel+" · "+strength.coins+" coins";buy.text=strength.level>=strength.maxLevel?"Maximum strength":"Upgrade · "+strength.UpgradeCost+" coins";buy.SetEnabled(NearShop()&&strength.level<strength.maxLevel&&strength.coins>=strength.UpgradeCost);free.style.display=shop&&shop.allowFreeTestUpgrade?DisplayStyle.Flex:DisplayStyle.None;free.SetEnabled(strength.level<strength.maxLevel);
            boxDetails.text="Capacity: "+strength.BoxCapacity+" chickens per box · 3 → 5 → 8";buyBox.text=strength.boxLevel>=2?"Maximum box size":"Upgrade box · "+strength.BoxUpgradeCost+" coins";buyBox.SetEnabled(NearShop()&&strength.boxLevel<2&&strength.coins>=strength.BoxUpgradeCost);
            // The care branch needs a selected pen. selected is null when no housing exists, and
            // then there is nothing to update.
            freeBox.style.display=shop&&shop.allowFreeTestUpgrade?DisplayStyle.Flex:DisplayStyle.None;freeBox.SetEnabled(strength.boxLevel<2);UpdateMarketShop();return;}if(!selected)return;
        // If the shown chicken moved to another pen, or none was shown but the pen now has
        // residents, the layout is stale, so the page is rebuilt instead of patched.
        if(resident&&resident.Home!=selected||!resident&&selected.Count>0){RefreshPage();return;}
        bool nearEntrance=selected.NearEntrance(transform);
        stock.text=selected.Count+"/"+selected.capacity+" chickens · Food "+Mathf.RoundToInt(selected.feed*100)+"% · Water "+Mathf.RoundToInt(selected.water*100)+"%";foodBar.style.width=Length.Percent(selected.feed*100);waterBar.style.width=Length.Percent(selected.water*100);
        // Anything at or above 0.999 counts as full, so tiny shortfalls don't keep the refill
        // buttons active.
        var supply=GetComponent<FarmerSupplies>();refillFood.SetEnabled(nearEntrance&&selected.feed<.999f&&supply&&supply.Carrying);refillFood.text="Pour feed sack";
        var bucket=GetComponent<FarmerWaterBucket>();refillWater.SetEnabled(nearEntrance&&selected.water<.999f&&bucket&&bucket.Carrying&&bucket.Fills>0);refillWater.text="Pour bucket";note.text=nearEntrance?"Food: buy a sack at the shop. T carries it, T at this entrance pours it, Q stows it. Or choose Pour feed sack above. Water: press R at the second-island well with no chicken or box held. Bring the full bucket here and choose Pour bucket, or close the book and press R. At the well: R to refill, Q to return the bucket.":"Buy feed sacks at the shop, then carry one to this entrance to refill food. T equips a sack; Q stows it. Water needs a full bucket from the well on the second island.";
        // Free-range progress is seconds over the threshold (at least 1), clamped: 30 of 60 s
        // fills half the bar. Quantity is clamped to between 1 and the shipment maximum. Packing
        // needs the entrance, free hands and space; the label names the first blocking reason.
        if(resident){var care=resident.GetComponent<ChickenCare>();if(!care){details.text="Care information is not available yet.";collect.SetEnabled(false);return;}details.text=care.GradeName+" · "+(care.FreeRange?"Free-range":"Conventional")+"\nFood "+Mathf.RoundToInt(care.food*100)+"%   Water "+Mathf.RoundToInt(care.water*100)+"%\nComfort "+Mathf.RoundToInt(care.comfort*100)+"%";estimate.text=care.Price+" coins · current sale estimate";rangeBar.style.width=Length.Percent(Mathf.Clamp01(care.freeRangeSeconds/Mathf.Max(1,care.freeRangeAfter))*100);int max=shipping?shipping.Maximum(selected,truck):0;saleQuantity=Mathf.Clamp(saleQuantity,1,Mathf.Max(1,max));saleSummary.text=max>0?saleQuantity+" / "+max+" chickens":"No shipment space";fewer.SetEnabled(saleQuantity>1);more.SetEnabled(saleQuantity<max);collect.SetEnabled(nearEntrance&&catcher.HeldCount==0&&(!supply||!supply.Busy)&&(!bucket||!bucket.Carrying)&&max>0);collect.text=shipping&&shipping.HasBox?"Load your current box first":catcher.HeldCount>0?"Place held chickens first":bucket&&bucket.Carrying?"Return the bucket at the well first":supply&&supply.Busy?"Stow your sack / finish scattering first":!nearEntrance?"Stand at this enclosure entrance":max>0?"Pack "+saleQuantity+" · "+shipping.Quote(selected,saleQuantity)+" coins":"Truck full/away or no birds available";}}
    /// <summary>
    /// Input blocking runs before guidance and pins, so elements shown in the same frame are
    /// already in the correct enabled state.
    /// </summary>
    void LateUpdate(){UpdateHudInput();UpdateFirstDayGuide();if(root!=null&&catcher&&catcher.enabled)UpdatePins();}
    /// <summary>
    /// Nullable so the first UpdateHudInput after a build always applies a state.
    /// </summary>
    bool? hudInputBlocked;
    void UpdateHudInput()
    {
        if(root==null)return;bool blocked=Modal;
        if(hudInputBlocked==blocked)return;
        // The enabled state changes only when Modal flips. Every top-level HUD element except the
        // page overlay and pause veil is disabled while modal, so book, pin and dispatch clicks
        // are ignored.
        hudInputBlocked=blocked;foreach(var element in root.Children())if(element!=overlay&&element!=pauseOverlay)element.SetEnabled(!blocked);
    }
    /// <summary>
    /// With a page open or no main camera, every pin is hidden and none is placed.
    /// </summary>
    void UpdatePins(){visiblePins.Clear();var camera=Camera.main;if(page!=0||pens==null||!camera){foreach(var existing in pinButtons.Values)if(existing.style.display!=DisplayStyle.None)existing.style.display=DisplayStyle.None;return;}
        foreach(var pen in pens)
        {
            // Only active pens within 35 m get pins.
            if(!pen||!pen.isActiveAndEnabled||Vector3.Distance(transform.position,pen.transform.position)>35)continue;
            // The anchor sits 2.2 units above the entrance. Points behind the camera or outside
            // viewport x 0.05 to 0.95 and y 0.1 to 0.85 are skipped and then hidden below.
            var world=(pen.entry?pen.entry.position:pen.transform.position)+Vector3.up*2.2f;var v=camera.WorldToViewportPoint(world);if(v.z<=0||v.x<.05f||v.x>.95f||v.y<.1f||v.y>.85f)continue;
            for(int panel=0;panel<2;panel++)
            {
                // Pins are created once per pen and panel and reused. Clicking opens the care page
                // and then forces the tab to that pen, overriding the entrance-based choice made
                // in OpenPage.
                if(!pinButtons.TryGetValue((pen,panel),out var pin)){pin=Button(pins,"",()=>{OpenPage(1);tab=System.Array.IndexOf(pens,pen);RefreshPage();},"pin");Text(pin,pen.housing==ChickenEnclosure.Housing.CoveredCage?"Cage":"Farm","pin-place");pin.Add(new SketchIcon(panel==0?"food":"water",58,62));pinLabels.Add(pin,Text(pin,"","caption"));pinLevels.Add(pin,-1);pin.tooltip=pen.Label+" · Click to open care. Refill at the enclosure entrance.";pinButtons.Add((pen,panel),pin);}    
                // The state packs the rounded percent and the low flag. Food at 0.296 gives 30%
                // and low, state 61; at 0.302 it gives 30% and not low, state 60. The "!"
                // therefore updates even when the percent text is unchanged.
                float amount=Mathf.Clamp01(panel==0?pen.feed:pen.water);int percent=Mathf.RoundToInt(amount*100);int pinState=percent*2+(amount<.3f?1:0);
                if(pinLevels[pin]!=pinState){pinLabels[pin].text=(panel==0?"Food ":"Water ")+percent+"%"+(amount<.3f?" !":"");pinLevels[pin]=pinState;}pin.EnableInClassList("pin-low",amount<.3f);
                // The food pin sits 53 px left of the anchor and the water pin 53 px right, with
                // viewport y flipped for UI coordinates.
                visiblePins.Add(pin);if(pin.style.display!=DisplayStyle.Flex)pin.style.display=DisplayStyle.Flex;pin.style.left=v.x*root.resolvedStyle.width+(panel==0?-53:53);pin.style.top=(1-v.y)*root.resolvedStyle.height;
            }
        }
        // Pins not placed this frame are hidden but kept, so they can reappear without being
        // recreated.
        foreach(var existing in pinButtons.Values)if(!visiblePins.Contains(existing)&&existing.style.display!=DisplayStyle.None)existing.style.display=DisplayStyle.None;
    }
    /// <summary>
    /// previousTimeScale starts at 1 for the case where resume runs before any pause stored a
    /// value. saleQuantity carries over between page rebuilds.
    /// </summary>
    float previousTimeScale=1f;int saleQuantity=1;readonly Label[] questStatuses = new Label[5];readonly VisualElement[] questCards = new VisualElement[5];string feedback="";
}
}
