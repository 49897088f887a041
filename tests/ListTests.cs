using System.Linq;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

// the lists: GScrollView over a GTouchScroll, GMenuList through NGUIScrollView, GGameObjectPool
public class ListTests : World
{
	// a scroll view item 50 high that shows the number it is given
	class Row : GScrollView.MonoVisualItem
	{
		public int shown;
		public override float getItemLocalHeight() { return 50; }
		public override float getItemLocalTopY() { return transform.localPosition.y; }
		public override void setItemLocalTopY(float y) { transform.localPosition = new Vector3(0, y, 0); }
		public override void setItemData(object data) { shown = (int)data; }
	}

	[Fact]
	public void AScrollViewLaysItsItemsOutFromDataScrollsAndHidesThoseOutOfSight()
	{
		Host.MainCamera();
		GTouchScroll touch = new GameObject("List").AddComponent<GTouchScroll>();
		touch.touchSize = new Vector2(200, 200);
		touch.touchAlign = GTouch.Align.TopCenter;
		GScrollView view = touch.gameObject.AddComponent<GScrollView>();
		GameObject content = Host.Child(touch.transform, "Content");
		touch.scrollTargets = new[] { new GTouchScroll.ScrollObject { target = content } };
		view.prototypeItem = Host.Child<Row>(content.transform, "Row");
		view.itemSpace = 10;
		Engine.Frame();

		view.setItemData(Enumerable.Range(0, 10).Cast<object>().ToArray());
		Engine.Frame();
		Row[] rows = view.getVisualItems().Select(o => o.GetComponent<Row>()).ToArray();
		Assert.Equal(Enumerable.Range(0, 10), rows.Select(r => r.shown));
		Assert.Equal(-120, rows[2].transform.localPosition.y);
		Assert.Equal(590, touch.scrollSize.y);
		Assert.Equal(new[] { true, true, true, true, false }, rows.Take(5).Select(r => r.gameObject.activeSelf));

		touch.setAnchorScrollY(1);
		Engine.Frame();
		Engine.Frame();
		Assert.False(rows[0].gameObject.activeSelf);
		Assert.True(rows[9].gameObject.activeSelf);
	}

	class Named : GMenuList.IDataItem { public int index; }

	// the code's own test item, which also keeps the data it is given
	class Slot : NGUIScrollView.ScrollItemForTest
	{
		public int shown = -1;
		public override void setItemData(GMenuList.IDataItem data) { shown = ((Named)data).index; }
	}

	static Slot SlotObject(Transform parent, string name)
	{
		Slot slot = Host.Child<Slot>(parent, name);
		slot.gameObject.AddComponent<BoxCollider>().size = new Vector3(100, 50, 1);
		return slot;
	}

	[Fact]
	public void ARecyclingListGivesEachVisibleItemItsDataAsItScrollsAfterItsDefaultItems()
	{
		GameObject scene = new GameObject("Scroll");
		scene.SetActive(false);
		UIScrollView scrollView = scene.AddComponent<UIScrollView>();
		UIPanel panel = scrollView.gameObject.AddComponent<UIPanel>();
		panel.baseClipRegion = new Vector4(0, 0, 200, 200);
		GameObject start = Host.Child(scrollView.transform, "Start", new Vector3(0, 75, 0));
		NGUIScrollView list = scrollView.gameObject.AddComponent<NGUIScrollView>();
		list.scrollView = scrollView;
		list.startPositionObj = start;
		list.prototypeItem = SlotObject(scrollView.transform, "Item");
		list.defaultItemObjs = new[] { SlotObject(scrollView.transform, "Header").gameObject };
		scene.SetActive(true);
		Engine.Frame();

		list.setItemData(Enumerable.Range(0, 20).Select(i => new Named { index = i }).ToArray());
		Slot[] slots = list.getVisualItems().Cast<Slot>().ToArray();
		Assert.Equal(Enumerable.Range(0, 7), slots.Select(s => s.shown));
		Assert.Equal(75 - 50 * 3, slots[3].transform.position.y);

		scrollView.transform.position = new Vector3(0, 150, 0);
		Engine.Frame();
		slots = list.getVisualItems().Cast<Slot>().ToArray();
		Assert.Equal(new[] { 0, 2, 3, 4, 5, 6, 7 }, slots.Select(s => s.shown));
	}

	[Fact]
	public void APoolHandsOutThePrototypeFirstThenClonesRecyclesAndResetsThem()
	{
		GameObject parent = new GameObject("Parent");
		GameObject prototype = Host.Child(parent.transform, "Proto", new Vector3(5, 5, 0));
		prototype.transform.localScale = new Vector3(2, 2, 2);
		GGameObjectPool pool = GGameObjectPool.CreatePrototypeUsual(prototype);
		Assert.False(prototype.activeSelf);
		GameObject first = pool.getObject();
		Assert.Same(prototype, first);
		Assert.True(first.activeSelf);
		GameObject second = pool.getObject();
		Assert.NotSame(prototype, second);
		Assert.Same(parent.transform, second.transform.parent);
		Assert.Equal(new Vector3(5, 5, 0), second.transform.localPosition);
		Assert.Equal(new Vector3(2, 2, 2), second.transform.localScale);
		pool.recycle(first);
		Assert.False(first.activeSelf);
		Assert.Same(first, pool.getObject());
		pool.recycleAll();
		Assert.Empty(pool.getUsingObjs());
		Assert.Equal(2, pool.getUnusingObjs().Count);

		GGameObjectPool plain = new GGameObjectPool(prototype, false).setParent(parent.transform).setReset(GGameObjectPool.Reset.Default).extend(3);
		Assert.Equal(3, plain.getUnusingObjs().Count);
		Assert.Equal(Vector3.one, plain.getObject().transform.localScale);
	}
}
