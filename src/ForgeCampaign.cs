/*
 * Keeps the serializable state of one forging run: the round counter, the gold wallet, sword
 * credits, the tribute quota and misses, owned relics, the relic shop, the merchant stock and
 * stored consumables. Each round starts in BeginRound, which pays out any pending settlement,
 * resets per-round counters and restocks the shop and merchant. Settle then judges the tribute
 * against Quota and may end the run. NextRound accepts only a settled, unfinished round with
 * nothing left to pay out. Relic offers are paid with swordCredits and merchant stock with wallet
 * gold. The Migrate methods upgrade older saved state before play resumes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class ForgeCampaign {
    /// <summary>
    /// OpenStarterRelics draws three different ids from this pool for the free first-round pick.
    /// </summary>
    public static readonly string[] StarterRelicPool = new[]{"nail","seal","coin","hold","repair","rage","shard","spark"};
    public ForgeRunRecord Record = new ForgeRunRecord();
    /// <summary>
    /// A balanceRevision below 2 makes MigrateContract run. A contractDeadlineRound of 0 means the
    /// config's contractRound applies.
    /// </summary>
    public int round = 1, balanceRevision, contractDeadlineRound;
    public string anonymousRunId;
    /// <summary>
    /// When positive, this replaces the config quota in BaseQuota. BeginRound sets it back to 0.
    /// </summary>
    public double resumedBaseQuota;
    public int firstInteractionMask;
    public int missedTributes, totalMissedTributes, inheritGrade, deliveryBonus;
    public int supplyBonus;
    public int supplyGrade, nextSupplyGrade, successfulTributes, supplyAllGrade;
    public int funeralClaims, funeralPending, funeralSupplied, endlessPaidTributes;
    /// <summary>
    /// tributeCredit is taken off Quota this round. Settle fills nextTributeCredit, and BeginRound
    /// moves it into tributeCredit.
    /// </summary>
    public double tributeCredit, nextTributeCredit;
    public bool overpaidTriple, lastRagePaid, merchantSoldOut;
    public bool pardonTriggered;
    public int taxSuccesses, oblivionBought, oblivionUsed;
    public int brokenSwords, damageEvents, holdEvents, greatEvents, feverEvents;
    public double inheritFlat;
    public int inheritSuccess;
    public List<ForgeUseStack> consumables = new List<ForgeUseStack>();
    public List<string> unlockedRelics = new List<string>();
    public int ossuarySuccessTickets, mourningGreatTickets;
    public bool preserveLegacyCredit, hookUsed, contractInk;
    public bool contractCleared, endless, clearRecorded;
    public int rerolls, wardCharges, wardsBought, swordCredits, rewindCharges, grudgeTickets;
    public ForgeElement selectedElement;
    public int highestOfferedGrade;
    public int roundOfferedGrade;
    public double wallet;
    public double startWallet;
    public double forecastInterest, paidInterest, pendingTribute, pendingInterest;
    public double interestRate, interestCap;
    public bool settled, shopping, finished, won, insured, tributeSucceeded, previousTributeSucceeded=true;
    public int merchantRound, relicRevision;
    /// <summary>
    /// Eight relic slots, where null marks an empty slot.
    /// </summary>
    public ForgeRelic[] relics = new ForgeRelic[8];
    public ForgeOffer[] offers = new ForgeOffer[3];
    public int paidRerolls;
    public int freeRerollUsedRound;
    public int inheritCharge;
    public int inheritanceChargeGrant;
    public double breakGoldEarned;
    public int starterRelicState; // 0 none, 1 choosing, 2 chosen
    public ForgeMerchantOffer[] merchantOffers = Array.Empty<ForgeMerchantOffer>();
    /// <summary>
    /// MigrateRelics recreates this array whenever it is missing or not exactly five long.
    /// </summary>
    public int[] ossuaryTickets = new int[5];
    public static bool IsForgeUse(string id)=>id is "ward" or "rewind" or "chalk" or "powder" or "starshard";
    /// <summary>
    /// These ids act at the moment of a merchant purchase and are not stored as uses.
    /// </summary>
    public static bool IsInstantPurchase(string id)=>id is "delivery" or "oblivion";
    public static bool IsRetiredUse(string id)=>id is "oil" or "candle" or "steelcore" or "contractink" or "echodust";
    /// <summary>
    /// Cashes out stacks of old saves. Retired items become gold at a fixed rate per id, so two oil
    /// give 1680. A delivery becomes 2 supply bonus per item. Oblivion removes one miss if there
    /// are 1 or 2 misses and none has been used, and the rest refund 6300 each. Example: 3 oblivion
    /// with 2 misses leaves 1 miss and pays 12600.
    /// </summary>
    public void MigrateConsumables(){
        consumables??=new();
        foreach(var u in consumables)if(u!=null&&u.count>0){
            if(IsRetiredUse(u.id)){wallet+=(u.id=="oil"?840:u.id=="candle"||u.id=="steelcore"?700:u.id=="contractink"?1680:1260)*u.count;u.count=0;}
            else if(u.id=="delivery"){deliveryBonus+=2*u.count;u.count=0;}
            else if(u.id=="oblivion"){if(missedTributes>0&&missedTributes<3&&oblivionUsed==0){missedTributes--;oblivionUsed++;u.count--;}wallet+=6300*u.count;u.count=0;}
        }
        // Emptied stacks are dropped, so Uses and Find only see live entries.
        consumables.RemoveAll(x=>x==null||x.count<=0);
        merchantOffers=Array.FindAll(merchantOffers??Array.Empty<ForgeMerchantOffer>(),x=>x!=null&&!IsRetiredUse(x.id));
        RefreshInterest();
    }
    /// <summary>
    /// Ward and rewind live in their own counters. Every other id is looked up in consumables, and
    /// a missing stack counts as 0.
    /// </summary>
    public int Uses(string id)=>id=="ward"?wardCharges:id=="rewind"?rewindCharges:consumables.Find(x=>x.id==id)?.count??0;
    /// <summary>
    /// A negative count spends uses. List stacks are created on demand and clamped at zero, while
    /// the ward and rewind counters are changed without a clamp.
    /// </summary>
    public void AddUses(string id,int count){if(id=="ward"){wardCharges+=count;return;}if(id=="rewind"){rewindCharges+=count;return;}var u=consumables.Find(x=>x.id==id);if(u==null){u=new ForgeUseStack{id=id};consumables.Add(u);}u.count=Math.Max(0,u.count+count);}
    /// <summary>
    /// Returns null on success, otherwise a localized reason. The checks run in order: the use is
    /// held and the round is open, then the sword exists and is unbroken, then the sword is below
    /// the grade cap, which rewind is exempt from.
    /// </summary>
    public string UseConsumable(string id,ForgeSword s,ForgeEnhancementBalance b,bool fever){
        if(!IsForgeUse(id)||finished||settled||Uses(id)<=0)return ForgeLocalization.T("use.unavailable");if(s==null||s.broken)return ForgeLocalization.T("use.need_sword");if(s.grade>=ForgeEconomy.GradeCap(b)&&id!="rewind")return ForgeLocalization.T("ui.0427b1616c");var e=s.effects;
        // Rewind is never spent here. The call only returns its control message.
        if(id=="rewind")return ForgeLocalization.T("use.rewind_control");
        // Ward is refused during fever, at full charge (10) or when already armed.
        if(id=="ward"){if(fever||e.charge>=10||e.wardArmed)return ForgeLocalization.T("use.unavailable");e.wardArmed=true;}
        else if(id=="chalk"){if(e.chalkArmed)return ForgeLocalization.T("use.already");e.chalkArmed=true;}
        else {
            // Powder and starshard need a normal strike: no fever and charge below 10.
            if(fever||e.charge>=10)return ForgeLocalization.T("use.normal_only");
            if(id=="powder"){if(e.powderArmed||e.candleArmed)return ForgeLocalization.T("use.already");e.powderArmed=true;}
            // Charge is capped at 10, so a charge of 8 becomes 10 and not 11.
            if(id=="starshard")e.charge=Math.Min(10,e.charge+3);
        }
        // Only a successful arming gets here, and it spends exactly one use.
        AddUses(id,-1);return null;
    }
    /// <summary>
    /// Allowed only after a won, cleared contract. The pending payout is credited first because
    /// NextRound refuses while PayoutPending is true. endless then keeps Settle from clearing the
    /// contract again.
    /// </summary>
    public bool ContinueContract(){if(!finished||!won||!contractCleared)return false;CreditAllSettlement();endless=true;missedTributes=0;finished=false;return NextRound();}
    /// <summary>
    /// Normally grants 1 credit. With hook, at least one reroll this round and an untouched sword
    /// (grade 0, no strikes), it grants 2, once per round, since BeginRound resets hookUsed.
    /// </summary>
    public int DepositCredit(ForgeSword sword){int n=1;if(Rank("hook")>0&&rerolls>0&&!hookUsed&&sword.grade==0&&sword.strikes==0){n=2;hookUsed=true;}swordCredits+=n;Record.swordCreditsEarned+=n;return n;}
    public int ContractDeadline=>contractDeadlineRound>0?contractDeadlineRound:ForgeEconomy.Data.config.contractRound;
    /// <summary>
    /// Pins the quota from the saved revision's table, so a resumed run keeps its old price. Past
    /// the table's end the quota grows 18% per round: with revision 1, round 23 gives 145000×1.18²
    /// ≈ 201898 before ForgeEconomy.Round.
    /// </summary>
    public void MigrateContract(){
        if(balanceRevision>=2)return;
        double[] old=balanceRevision==0?new[]{1800.0,1950,2100,2350,2550,2850,3100,3550,4150,4850,5650,6550,7500,8800,10400,12250,14350,16650,19500,22850,27300,32100,38400,46150,56350,68750,83250,102250,125450,155000}:new[]{1800.0,2100,2600,3300,4200,5400,6900,8800,11200,14200,17800,22300,27900,34800,43300,53600,66000,81000,99000,120000,145000};
        // Math.Max guards round 0 from a negative index.
        if(resumedBaseQuota<=0)resumedBaseQuota=round<=old.Length?old[Math.Max(0,round-1)]:ForgeEconomy.Round(old[^1]*Math.Pow(1.18,round-old.Length));
        // Makes Quota subtract the full legacy credit instead of capping it at 30%.
        preserveLegacyCredit=true;
        // Taking the larger value keeps a migrated late run from already being past its deadline.
        if(contractDeadlineRound<=0)contractDeadlineRound=Math.Max(round,ForgeEconomy.Data.config.contractRound);
        balanceRevision=2;
    }
    public bool NoHeatingRequired=>Rank("lifecontract")>0;
    public int SwordSupply=>ForgeSlotsMod.DailySupply()+Rank("supply")+supplyBonus;
    /// <summary>
    /// A free voucher reroll costs 0. Otherwise the price is max(150, 15% of BaseQuota) times 2.5
    /// per paid reroll, rounded up. With a BaseQuota of 2000 that gives 300, then 750, then 1875.
    /// </summary>
    public double RerollPrice=>FreeRerollAvailable?0:Math.Ceiling(Math.Max(150,BaseQuota*0.15)*Math.Pow(2.5,paidRerolls));
    public double OfferPrice(ForgeItemDefinition i)=>StarterRelicPending?0:i.price;
    public bool PayoutPending=>pendingTribute>0||pendingInterest>0;
    /// <summary>
    /// Returns only 0 or 1, so an expression like 2*Rank(x) adds 0 or 2. Deferred ids and element
    /// relics always report 0.
    /// </summary>
    public int Rank(string id){if(ForgeEconomy.Deferred(id)||ForgeReworkRules.Element(id)!=ForgeElement.None)return 0;foreach(var r in relics)if(r!=null&&r.id==id)return r.rank>0?1:0;return 0;}
    public double BaseQuota=>resumedBaseQuota>0?resumedBaseQuota:ForgeEconomy.Data.config.Quota(round);
    /// <summary>
    /// Ink cuts the quota by 20% and letter by 10%. Without legacy credit, the credit is capped at
    /// 30% of the reduced quota. Example: base 2000 with letter is 1800, and a credit of 700 is
    /// capped at 540, leaving 1260. The result never goes below 0.
    /// </summary>
    public double Quota{get{double q=BaseQuota*(contractInk?.8:1)*(Rank("letter")>0?.9:1);return Math.Max(0,ForgeEconomy.Round(q-(preserveLegacyCredit?tributeCredit:Math.Min(tributeCredit,q*.3))));}}
    /// <summary>
    /// Pending settlement is credited before the resets, so unpaid gold is not lost. MigrateRelics
    /// runs before the relic loop, so removed relics are refunded first.
    /// </summary>
    public void BeginRound(){
        balanceRevision=2;
        // From a new round on, the config quota and the capped credit apply.
        resumedBaseQuota=0;preserveLegacyCredit=false;
        if(contractDeadlineRound<=0)contractDeadlineRound=ForgeEconomy.Data.config.contractRound;
        CreditAllSettlement();
        MigrateRelics();
        // Delivery and funeral bonuses collected last round become this round's supplyBonus, and
        // their sources are cleared.
        startWallet=wallet;rerolls=paidRerolls=0;wardsBought=0;hookUsed=contractInk=false;supplyBonus=deliveryBonus;deliveryBonus=0;funeralSupplied=funeralPending;supplyBonus+=funeralSupplied;funeralPending=0;funeralClaims=0;
        tributeCredit=nextTributeCredit;nextTributeCredit=0;pardonTriggered=false;
        // Badge grants grade 2 supply after a paid tribute, never in round 1. Lifecontract raises
        // it to at least 7, and a testament grade from Settle can raise it further.
        supplyAllGrade=round>1&&previousTributeSucceeded&&Rank("badge")>0?2:0;
        if(NoHeatingRequired)supplyAllGrade=Math.Max(supplyAllGrade,7);
        supplyGrade=Math.Max(supplyAllGrade,nextSupplyGrade);nextSupplyGrade=0;
        selectedElement=ForgeElement.Iron;
        // Relics whose definition no longer exists are removed, and every kept relic is set back
        // to rank 1.
        for(int r=0;r<relics.Length;r++)if(relics[r]!=null){
            if(ForgeEconomy.Item(relics[r].id)==null){relics[r]=null;continue;}
            relics[r].rank=1;
        }
        roundOfferedGrade=0;interestRate=interestCap=0;RefreshInterest();
        settled=shopping=finished=won=insured=false;paidInterest=0;
        offers=new ForgeOffer[3];
        // The relic shop opens only from round 2 on. Round 1 uses the starter pick.
        shopping=round>=2;
        if(shopping)GenerateOffers(()=>UnityEngine.Random.value);
        PrepareMerchantStock();
    }
    /// <summary>
    /// Returns false if the round is already settled or finished. Quota is read once before any
    /// state changes, and a tribute equal to the quota counts as paid.
    /// </summary>
    public bool Settle(double tribute,Func<double> random,bool deferPayout=false){
        if(settled||finished)return false;var quota=Quota;var before=missedTributes;settled=true;
        tributeSucceeded=won=tribute>=quota;if(quota>0&&tribute>=quota*3)overpaidTriple=true;
        // Records paying while one miss away from failing.
        if(won&&before==2)lastRagePaid=true;
        if(won&&endless)endlessPaidTributes++;
        // Royalchange credits 30% of any overpayment toward next round, capped at 30% of next
        // round's config quota (with letter applied). Example: a quota of 1000 and a tribute of
        // 1600 give 180.
        if(Rank("royalchange")>0)nextTributeCredit=ForgeEconomy.Round(Math.Min(Math.Max(0,tribute-quota)*.30,ForgeEconomy.Data.config.Quota(round+1)*(Rank("letter")>0?.9:1)*.3));
        // On a miss the counters rise. On a paid tribute, testament with an offered grade of 10 or
        // more sets next round's supply grade to 30% by integer math, so 13 gives 3.
        if(!won){missedTributes++;totalMissedTributes++;if(Rank("mourning")>0)mourningGreatTickets=ForgeEconomy.Increment(mourningGreatTickets,1);}
        else{successfulTributes++;if(Rank("collector")>0){taxSuccesses++;swordCredits++;Record.swordCreditsEarned++;}if(roundOfferedGrade>=10&&Rank("testament")>0)nextSupplyGrade=roundOfferedGrade*30/100;}
        // With deferPayout the tribute stays pending, and NextRound stays blocked until
        // CreditSettlement drains it.
        paidInterest=0;pendingTribute=Math.Max(0,tribute);pendingInterest=paidInterest;if(!deferPayout)CreditAllSettlement();
        var contractClear=round>=ContractDeadline&&!endless;var lastRageFailed=missedTributes>=3;
        // Dragonpardon is used up to cancel the third miss, which leaves 2 misses. Rank>0
        // guarantees FindIndex finds a slot.
        if(lastRageFailed&&Rank("dragonpardon")>0){int p=Array.FindIndex(relics,r=>r!=null&&r.id=="dragonpardon");relics[p]=null;missedTributes=2;lastRageFailed=false;pardonTriggered=true;}
        if(contractClear)contractCleared=!lastRageFailed;
        // Reaching the deadline with fewer than three misses counts as won, even if this round's
        // tribute fell short.
        finished=lastRageFailed||contractClear;if(finished)won=!lastRageFailed;
        shopping=false;
        return true;
    }
    public bool NextRound(){if(!settled||finished||PayoutPending)return false;previousTributeSucceeded=tributeSucceeded;round++;BeginRound();return true;}
    /// <summary>
    /// Credits at most what is pending and never less than 0, and returns the amount actually paid.
    /// With 500 pending, a request for 800 pays 500.
    /// </summary>
    public double CreditSettlement(double amount,bool interest){var pending=interest?pendingInterest:pendingTribute;var credit=Math.Max(0,Math.Min(pending,amount));if(interest)pendingInterest-=credit;else pendingTribute-=credit;wallet+=credit;Record.goldEarned+=credit;return credit;}
    public void CreditAllSettlement(){CreditSettlement(pendingTribute,false);CreditSettlement(pendingInterest,true);}
    /// <summary>
    /// Fills up to three slots from non-consumable items that are available by this round, unlocked
    /// and below their cap. Each pick is removed, so slots never repeat, and fewer slots fill when
    /// the pool runs dry.
    /// </summary>
    public void GenerateOffers(Func<double> random){
        int shopRound=round;
        var pool=ForgeEconomy.Data.items.Where(i=>!i.consumable&&!ForgeEconomy.Deferred(i.id)&&i.min<=shopRound&&(string.IsNullOrEmpty(i.unlock)||unlockedRelics.Contains(i.id)||ForgeEconomy.PermanentUnlock(i.unlock))&&Rank(i.id)<i.Cap(shopRound)).ToList();
        offers=new ForgeOffer[3];
        for(int slot=0;slot<3 && pool.Count>0;slot++){
            double roll=random();
            double epicChance=shopRound<4?.15:shopRound<7?.25:shopRound<13?.35:.42;
            double mythicChance=shopRound<6?0:shopRound<9?.05:shopRound<13?.12:shopRound<17?.22:.30;
            // At round 10, mythic is .12 and epic .35. A roll of .10 gives mythic, .30 gives epic
            // and .50 gives common.
            int rarity=roll<mythicChance?2:roll<mythicChance+epicChance?1:0;
            var eligible=pool.Where(i=>i.rarity==rarity).ToList();
            // If no item has the rolled rarity, the lowest rarity present is used instead.
            if(eligible.Count==0)eligible=pool.Where(i=>i.rarity==pool.Min(p=>p.rarity)).ToList();
            // Chosen starts as the last entry in case rounding keeps target from ever dropping
            // below 0.
            var target=random()*eligible.Sum(x=>ForgeEconomy.OfferWeight(x.id,shopRound));var chosen=eligible[^1];
            foreach(var def in eligible){target-=ForgeEconomy.OfferWeight(def.id,shopRound);if(target<0){chosen=def;break;}}
            offers[slot]=new ForgeOffer{id=chosen.id,cap=chosen.Cap(shopRound),price=OfferPrice(chosen)};pool.Remove(chosen);
        }
    }
    public string Reroll(Func<double> random){
        if(StarterRelicPending)return ForgeLocalization.T("starter.no_reroll");
        if(!shopping||settled||finished)return ForgeLocalization.T("ui.cae42cc515");
        var price=RerollPrice;if(wallet<price)return ForgeLocalization.T("ui.7eb18d1c94");
        // Only paid rerolls raise the next price. rerolls counts both kinds, which hook's check
        // relies on.
        if(FreeRerollAvailable)freeRerollUsedRound=round;else paidRerolls++;
        wallet-=price;rerolls++;GenerateOffers(random);RefreshInterest();return null;
    }
    /// <summary>
    /// Relics cost swordCredits, not wallet gold. The price is recomputed here so a stale stored
    /// price can't apply.
    /// </summary>
    public string Purchase(int offerIndex,int replaceIndex=-1){
        ForgeSlotsMod.Normalize(this);
        if(!shopping||settled||finished||offerIndex<0||offerIndex>=3)return ForgeLocalization.T("ui.144f266455");var offer=offers[offerIndex];
        if(offer==null||offer.sold)return ForgeLocalization.T("ui.8a75608b01");
        var def=ForgeEconomy.Item(offer.id);
        if(def==null)return ForgeLocalization.T("ui.8a75608b01");
        offer.price=OfferPrice(def);
        if(ForgeEconomy.Deferred(def.id))return ForgeLocalization.T("use.unavailable");
        if(def.consumable)return ForgeLocalization.T("ui.consumables_merchant");
        if(!def.consumable&&Rank(offer.id)>0)return ForgeLocalization.T("ui.45d3f7fb8f");
        if(swordCredits<offer.price)return ForgeLocalization.T("ui.54cab2f433");
        // Owned relics are refused above, so this only reuses a slot holding the same id at rank
        // 0. Otherwise the first empty slot is used.
        int slot=Array.FindIndex(relics,r=>r!=null&&r.id==offer.id);
        if(slot<0)slot=Array.FindIndex(relics,r=>r==null||string.IsNullOrEmpty(r.id));
        if(slot<0)return ForgeLocalization.T("template.inventory_full");
        if(relics[slot]==null||relics[slot].id!=offer.id)relics[slot]=new ForgeRelic{id=offer.id};
        relics[slot].rank=1;ClearUnownedRelicProgress();
        // Any other offer with the same id is closed as well.
        swordCredits-=(int)offer.price;offer.sold=true;foreach(var o2 in offers)if(o2!=null&&o2.id==offer.id)o2.sold=true;
        // Taking a starter relic ends the pick and closes the remaining free offers.
        if(StarterRelicPending){starterRelicState=2;shopping=false;foreach(var o2 in offers)if(o2!=null)o2.sold=true;}
        if(selectedElement==ForgeElement.None)selectedElement=ForgeReworkRules.Element(offer.id);
        // If the selected element's relic is no longer owned, the first owned element relic is
        // selected, or None if there is none.
        if(selectedElement!=ForgeElement.None&&!relics.Any(r=>r!=null&&r.id==ForgeReworkRules.ElementId(selectedElement)))selectedElement=relics.Where(r=>r!=null).Select(r=>ForgeReworkRules.Element(r.id)).FirstOrDefault(e=>e!=ForgeElement.None);
        RefreshStockPrices();
        RefreshInterest();return null;
    }
    void RefreshStockPrices(){foreach(var o in offers)if(o!=null&&!o.sold){var i=ForgeEconomy.Item(o.id);if(i!=null)o.price=OfferPrice(i);}}
    /// <summary>
    /// Removing a relic also clears its progress counters and reprices open offers.
    /// </summary>
    public bool RemoveRelic(int index){if(finished||index<0||index>=relics.Length||relics[index]==null||string.IsNullOrEmpty(relics[index].id))return false;relics[index]=null;ClearUnownedRelicProgress();RefreshStockPrices();RefreshInterest();return true;}
    /// <summary>
    /// Zeroes the progress counters of relics not owned. inheritGrade survives while either holy or
    /// dawnsheath is owned.
    /// </summary>
    void ClearUnownedRelicProgress(){
        if(Rank("grudge")==0)grudgeTickets=0;
        if(Rank("holy")==0&&Rank("dawnsheath")==0){inheritGrade=inheritanceChargeGrant=0;}
        if(Rank("burial")==0)inheritCharge=0;
        if(Rank("tooth")==0){inheritFlat=0;inheritSuccess=0;}
        if(Rank("collector")==0)taxSuccesses=0;
    }
    void RefreshInterest(){forecastInterest=interestRate=interestCap=0;}
    /// <summary>
    /// The merchant opens in rounds 3, 6, 9 and so on.
    /// </summary>
    public static bool IsMerchantRound(int value)=>value>=3&&value%3==0;
    public bool MerchantOpen=>IsMerchantRound(round)&&merchantRound==round&&!settled&&!finished;
    /// <summary>
    /// The visit is round/3: round 3 gives 2 swords, round 9 gives 3, round 21 gives 4 and round 24
    /// on gives 5.
    /// </summary>
    public static int BasicSwordStock(int visit)=>visit<=1?2:visit<=3?3:visit<=7?4:5;
    public static bool StrongConsumable(string id)=>id is "rewind" or "powder" or "oblivion";
    /// <summary>
    /// Splits multi-unit ward offers into single units, then reprices each open offer from
    /// firstPrice and its multiplier, rounded up to tens.
    /// </summary>
    public void RefreshMerchantPrices(){
        foreach(var o in merchantOffers)if(o!=null&&!o.sold){
            if(o.id=="ward"&&o.quantity>1){
                // Without a stored first price, it is recovered by dividing the current price by
                // the multiplier.
                double first=o.firstPrice>0?o.firstPrice:o.price/o.PriceMultiplier;
                o.firstPrice=first/o.quantity;o.quantity=1;
            }
            if(o.firstPrice>0)o.price=Math.Ceiling(o.firstPrice*o.PriceMultiplier/10)*10;
        }
    }
    /// <summary>
    /// Clears stock outside merchant rounds. On a reload within the same round it only reprices.
    /// Otherwise slot 0 is swords, slot 1 is food and the rest are consumables.
    /// </summary>
    public void PrepareMerchantStock(Func<double> random=null){
        if(!IsMerchantRound(round)){merchantRound=0;merchantOffers=Array.Empty<ForgeMerchantOffer>();return;}
        if(merchantRound==round&&merchantOffers.Length>0){RefreshMerchantPrices();return;}
        random??=() => UnityEngine.Random.value;
        // The base is 4 slots before round 6, 5 before round 15 and 6 after, plus 2 with
        // ghostledger.
        merchantRound=round;int slots=(round<6?4:round<15?5:6)+2*Rank("ghostledger");
        merchantOffers=new ForgeMerchantOffer[slots];
        int grade=round<9?0:round<15?2:4;
        // The sword price is max(700, 40% of BaseQuota), rounded up to tens. A base of 2000 gives
        // 800.
        merchantOffers[0]=Offer("sword",.4,700,1);merchantOffers[0].grade=0;merchantOffers[0].stock=BasicSwordStock(round/3)+2*Rank("silverpermit");
        double foodRoll=random();
        // The three foods are equally likely. At grade 2 the multiplier is 1.75×1.6 = 2.8, so a
        // base of 5000 prices food at 3250×2.8 = 9100.
        merchantOffers[1]=Offer(foodRoll<1.0/3?"seafood":foodRoll<2.0/3?"worldtree":"funerary",.65,1100,1.75*(grade==2?1.6:grade==0?1:2.4));merchantOffers[1].grade=grade;
        // Oblivion is stocked only if it was never bought or used and at least one tribute is
        // missed.
        var pool=ForgeEconomy.Data.items.Where(x=>x.consumable&&x.min<=round&&(x.id!="oblivion"||(oblivionBought==0&&oblivionUsed==0&&missedTributes>0))).ToList();
        for(int i=2;i<slots;i++){
            ForgeItemDefinition def;
            // Round 3 always offers ward then rewind in slots 2 and 3.
            if(round==3&&i<4)def=ForgeEconomy.Item(i==2?"ward":"rewind");
            else {
                // An empty pool fills the slot with another grade 0 sword offer.
                if(pool.Count==0){merchantOffers[i]=Offer("sword",.4,700,1);merchantOffers[i].grade=0;continue;}
                // Mythic consumables each pass this filter with a 22% chance. If none pass, the
                // whole pool is used.
                var candidates=pool.Where(x=>x.rarity<2||random()<.22).ToList();if(candidates.Count==0)candidates=pool;
                if(i==2){var strong=candidates.Where(x=>x.id=="ward"||x.id=="rewind").ToList();if(strong.Count>0)candidates=strong;}
                // Math.Min keeps a random value of 1 inside the list.
                def=candidates[Math.Min(candidates.Count-1,(int)(random()*candidates.Count))];
            }
            // Strong consumables cost more (×1.8) and stock one. Others cost ×1.4 and stock three.
            var strongConsumable=StrongConsumable(def.id);
            merchantOffers[i]=Offer(def.id,def.goldFraction,def.goldMinimum,strongConsumable?1.8:1.4);
            merchantOffers[i].stock=strongConsumable?1:3;
            merchantOffers[i].quantity=def.quantity;
            pool.Remove(def);
        }
    }
    /// <summary>
    /// price and firstPrice start equal: the larger of the minimum and the quota share, times the
    /// multiplier, rounded up to tens.
    /// </summary>
    ForgeMerchantOffer Offer(string id,double fraction,double minimum,double multiplier=1)=>new(){id=id,price=Math.Ceiling(Math.Max(minimum,BaseQuota*fraction)*multiplier/10)*10,firstPrice=Math.Ceiling(Math.Max(minimum,BaseQuota*fraction)*multiplier/10)*10,stock=1};
    /// <summary>
    /// Returns null when the purchase may proceed. Oblivion needs 1 or 2 misses and no earlier
    /// purchase or use.
    /// </summary>
    public string MerchantPurchaseError(int index,bool canReceiveSword){
        if(!MerchantOpen)return ForgeLocalization.T("ui.fbd996041d");
        if(index<0||index>=merchantOffers.Length||merchantOffers[index]==null||merchantOffers[index].Remaining<=0)return ForgeLocalization.T("ui.e686ee9e12");
        var offer=merchantOffers[index];if(offer.IsSword&&!canReceiveSword)return ForgeLocalization.T("ui.bbcd22dbca");
        if(IsRetiredUse(offer.id))return ForgeLocalization.T("use.unavailable");
        if(offer.id=="oblivion"&&(oblivionBought>0||oblivionUsed>0||missedTributes<=0||missedTributes>=3))return ForgeLocalization.T("use.unavailable");
        return wallet<offer.price?ForgeLocalization.T("ui.f3aeeb0c04"):null;
    }
    public string PurchaseMerchant(int index,bool canReceiveSword){
        var error=MerchantPurchaseError(index,canReceiveSword);if(error!=null)return error;
        var offer=merchantOffers[index];if(offer.firstPrice<=0)offer.firstPrice=offer.price;
        // The offer counts as sold once purchases reach Capacity. Until then it is repriced from
        // firstPrice.
        wallet-=offer.price;offer.purchases++;offer.sold=offer.purchases>=offer.Capacity;
        if(!offer.sold)offer.price=Math.Ceiling(offer.firstPrice*offer.PriceMultiplier/10)*10;
        // Each delivery adds 2 supply per unit to next round, and oblivion removes a miss at once.
        // A sword changes nothing here but the payment.
        if(offer.id=="delivery")deliveryBonus+=2*offer.quantity;
        else if(offer.id=="oblivion"){missedTributes--;oblivionBought++;oblivionUsed++;}
        else if(!offer.IsSword)AddUses(offer.id,offer.quantity);
        // merchantSoldOut is set only when every slot is filled and sold.
        if(merchantOffers.Length>0&&System.Array.TrueForAll(merchantOffers,o=>o!=null&&o.sold))merchantSoldOut=true;RefreshInterest();return null;
    }
    public bool FreeRerollAvailable=>Rank("voucher")>0&&freeRerollUsedRound!=round;
    /// <summary>
    /// Staged upgrades (revisions 3, 4 and 5) each run once, in order. Removed relics are refunded
    /// with sword credits: ledger, safe and patchbag give 1 each and burial gives 2. Offers of
    /// deferred relics close, and the rest reset to their definition price unless the starter pick
    /// is open.
    /// </summary>
    public void MigrateRelics(){
        if(relicRevision<3){
            paidRerolls=rerolls;
            for(int r=0;r<relics.Length;r++)if(relics[r]!=null){
                if(relics[r].id=="ledger"||relics[r].id=="safe"){swordCredits=ForgeEconomy.Increment(swordCredits,1);Record.swordCreditsEarned++;relics[r]=null;}
            }
            foreach(var o in offers)if(o!=null){if(ForgeEconomy.Deferred(o.id))o.sold=true;else{var d=ForgeEconomy.Item(o.id);if(d!=null&&!o.sold&&!StarterRelicPending)o.price=d.price;}}
            relicRevision=3;
        }
        if(relicRevision<4){
            for(int i=0;i<relics.Length;i++)if(relics[i]!=null&&relics[i].id=="patchbag"){swordCredits=ForgeEconomy.Increment(swordCredits,1);Record.swordCreditsEarned=ForgeEconomy.Increment(Record.swordCreditsEarned,1);relics[i]=null;}
            foreach(var offer in offers)if(offer!=null&&!offer.sold){if(ForgeEconomy.Deferred(offer.id))offer.sold=true;else{var d=ForgeEconomy.Item(offer.id);if(d!=null&&!StarterRelicPending)offer.price=d.price;}}
            relicRevision=4;
        }
        if(relicRevision<5){
            for(int i=0;i<relics.Length;i++)if(relics[i]!=null&&relics[i].id=="burial"){swordCredits=ForgeEconomy.Increment(swordCredits,2);Record.swordCreditsEarned=ForgeEconomy.Increment(Record.swordCreditsEarned,2);relics[i]=null;}
            foreach(var offer in offers)if(offer!=null&&offer.id=="burial")offer.sold=true;
            inheritCharge=0;
            relicRevision=5;
        }
        if(ossuaryTickets==null||ossuaryTickets.Length!=5)ossuaryTickets=new int[5];
        interestRate=interestCap=forecastInterest=0;
    }
    public bool StarterRelicPending=>starterRelicState==1;
    /// <summary>
    /// Works only in round 1, once, before settling. It offers three distinct free relics with cap
    /// 1, and Purchase finishes the pick.
    /// </summary>
    public bool OpenStarterRelics(Func<double> random){
        if(round!=1||starterRelicState!=0||finished||settled)return false;
        var pool=new List<string>(StarterRelicPool);
        offers=new ForgeOffer[3];
        // The clamp keeps a random value of 1 inside the pool.
        for(int i=0;i<3;i++){int pick=Math.Min(pool.Count-1,Math.Max(0,(int)(random()*pool.Count)));offers[i]=new ForgeOffer{id=pool[pick],cap=1,price=0};pool.RemoveAt(pick);}
        starterRelicState=1;shopping=true;
        return true;
    }
}
