/*
 * Behaviour for loot props that refill over time. Per-frame work is throttled to one tick in
 * twelve per instance; it refreshes the open socket and sets a three-state ready indicator from
 * how many slots in the prop's refreshable data are flagged. The tooltip shows a "Full in" line,
 * hidden when maxAmount is 1, and either a "Next item in" line or "Ready for Collection", both
 * derived from the scheduled refresh tick. The editorOnly fields are inspector values and are not
 * read by this class.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class RefreshableLootBehavior : PropBehaviour
{
	public ItemSocket openSocket;
	public BaseStep readyIndicator;
	/// <summary>
	/// FormerlySerializedAs lets values saved under the old field names still load into the renamed
	/// fields.
	/// </summary>
	[FormerlySerializedAs("itemGiven")]
	public InventoryItemPrototypeId editorOnly_itemGiven=InventoryItemPrototypeId.Obtainium;
	[FormerlySerializedAs("maxAmount")]
	public int editorOnly_maxAmount=1;
	[FormerlySerializedAs("amountPerPull")]
	public int editorOnly_amountPerPull=1;
	public ResearchId editorOnly_requiredId=ResearchId.Base;

	public RefreshableLootBehavior(PropPrototypeId id) : base(id) { }

	public override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);

		if(readyIndicator==null)
		{
			return;
		}
		readyIndicator.Init();
	}

	public override unsafe void Update()
	{
		// Each instance works only on ticks where currentTick mod 12 equals its instance ID mod
		// 12. For example, ID 30 gives 6, so it runs on ticks 6, 18, 30 and so on, which spreads
		// containers across ticks.
		ulong modder=12uL;
		if((ulong)gameObject.GetInstanceID()%modder!=PiperMain.p.game.world.data.currentTick%modder)
		{
			return;
		}

		Prop* prop=PiperMain.p.game.world.tryGet(propHandle,PropPrototypeId);

		if(prop==null)
		{
			return;
		}

		if(openSocket!=null)
		{
			openSocket.UpdateVisuals();
		}

		updateStatusIndicator();
	}

	private unsafe void updateStatusIndicator()
	{
		if(readyIndicator==null)
		{
			return;
		}

		Prop* prop=PiperMain.p.game.world.tryGet(propHandle,PropPrototypeId);

		if(prop==null)
		{
			return;
		}

		// Counts slots whose getCollected flag is set; the tooltip treats this count as items
		// ready to take.
		int canCollectAmount=0;
		for(int i=0;i<prop->data.refreshable.maxAmount;i++)
		{
			if(prop->data.refreshable.getCollected(i))
			{
				canCollectAmount++;
			}
		}
		bool isFull=canCollectAmount==prop->data.refreshable.maxAmount;
		bool hasNone=canCollectAmount==0;

		// The indicator gets state 2 when every slot is set, 0 when none is set, and 1 otherwise;
		// e.g. 1 of 3 gives 1. With maxAmount 0 the count is 0, and isFull is checked first, so
		// the state is 2.
		if(isFull)
		{
			readyIndicator.SetState(2);
		}
		else if(hasNone)
		{
			readyIndicator.SetState(0);
		}
		else
		{
			readyIndicator.SetState(1);
		}
	}

	public new unsafe static TooltipElement staticCreateTooltip(PropHandle propHandle)
	{
		TooltipElement tooltip=baseStaticCreateTooltip(propHandle);

		Label timeLabel=new Label {
			name="time",
		};
		timeLabel.AddToClassList("hudtext");

		Label nextLabel=new Label {
			name="next",
		};
		nextLabel.AddToClassList("hudtext");

		tooltip.Add(timeLabel);
		tooltip.Add(nextLabel);

		// With maxAmount 1, the "Full in" line is hidden, leaving only the next-item line.
		if(propHandle.p->data.refreshable.maxAmount==1)
		{
			timeLabel.style.display=DisplayStyle.None;
		}

		return tooltip;
	}

	public new unsafe static void staticUpdateTooltip(PropHandle propHandle,TooltipElement tooltip)
	{
		baseStaticUpdateTooltip(propHandle,tooltip);

		Prop* prop=propHandle.p;
		// The defaults assume nothing is ready and no refresh is scheduled. Full takes
		// respawnTicksPerScrap × amountPerPull × maxAmount ticks, and one item takes
		// respawnTicksPerScrap × amountPerPull ticks.
		int ticksUntilFull=Constants.respawnTicksPerScrap*prop->data.refreshable.amountPerPull*prop->data.refreshable.maxAmount;
		int ticksUntilNext=Constants.respawnTicksPerScrap*prop->data.refreshable.amountPerPull;
		int canCollectAmount=0;
		for(int i=0;i<prop->data.refreshable.maxAmount;i++)
		{
			if(prop->data.refreshable.getCollected(i))
			{
				canCollectAmount++;
			}
		}
		// ulong.MaxValue means no refresh is scheduled, so the defaults stand. Otherwise, with 100
		// ticks per item, maxAmount 3, 1 item ready and the next refresh 40 ticks away: next = 40
		// and full = 300 − 2×100 + 40 = 140.
		if(prop->data.refreshable.nextRefreshTick<ulong.MaxValue)
		{
			ticksUntilNext=(int)(prop->data.refreshable.nextRefreshTick-PiperMain.p.game.world.data.currentTick);
			ticksUntilFull=ticksUntilFull-(canCollectAmount+1)*Constants.respawnTicksPerScrap*prop->data.refreshable.amountPerPull+ticksUntilNext;
		}

		// Ticks are divided by 60 before being formatted as seconds, and any remainder is
		// truncated.
		string timeLabelText="Full in "+Utils.formatSecondsAsTime(ticksUntilFull/60);
		string nextLabelText="Next item in "+Utils.formatSecondsAsTime(ticksUntilNext/60);

		// The class is removed first, so a container that was ready and has since been emptied
		// loses the "correct" highlight.
		tooltip.Q<Label>("next").RemoveFromClassList("correct");
		if(canCollectAmount>0)
		{
			tooltip.Q<Label>("next").AddToClassList("correct");
			nextLabelText="Ready for Collection";
		}

		tooltip.Q<Label>("time").text=timeLabelText;
		tooltip.Q<Label>("next").text=nextLabelText;
	}
}
