/*
 * Checks the layout numbers of the three list helpers. GScrollView places items from setItemData
 * down a GTouchScroll and hides those outside its touch area. The menu list gives a fixed set of
 * visual items new entries as it scrolls. GGameObjectPool hands out and takes back copies of a
 * prototype.
 */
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
		// Rows are 50 high with itemSpace 10, giving a pitch of 60.
		view.prototypeItem = Host.Child<Row>(content.transform, "Row");
		view.itemSpace = 10;
		Engine.Frame();

		view.setItemData(Enumerable.Range(0, 10).Cast<object>().ToArray());
		Engine.Frame();
		Row[] rows = view.getVisualItems().Select(o => o.GetComponent<Row>()).ToArray();
		Assert.Equal(Enumerable.Range(0, 10), rows.Select(r => r.shown));
		// Row tops go 0, -60, -120, so row 2 is at -120. The scroll size is 10 * 50 + 9 * 10 =
		// 590.
		Assert.Equal(-120, rows[2].transform.localPosition.y);
		Assert.Equal(590, touch.scrollSize.y);
		// In the 200 high area, rows 0 to 3 (tops down to -180) show, and row 4, starting at -240,
		// is hidden.
		Assert.Equal(new[] { true, true, true, true, false }, rows.Take(5).Select(r => r.gameObject.activeSelf));

		// Anchoring at 1 scrolls to the end, so the first row leaves sight and the last comes in.
		touch.setAnchorScrollY(1);
		Engine.Frame();
		Engine.Frame();
		Assert.False(rows[0].gameObject.activeSelf);
		Assert.True(rows[9].gameObject.activeSelf);
	}

	[Fact]
	public void ARecyclingListGivesEachVisibleItemItsDataAsItScrollsAfterItsDefaultItems()
	{
		GameObject scene = new GameObject("Scene");
		scene.SetActive(false);
		// The list is built under an inactive parent, which is only then activated.
		NGUIScrollView list = Scenes.MenuList(scene.transform);
		scene.SetActive(true);
		Engine.Frame();

		list.setItemData(Enumerable.Range(0, 20).Select(i => new Entry { text = i.ToString() }).ToArray());
		NGUIScrollView.ScrollItem[] items = list.getVisualItems();
		Assert.Equal(Enumerable.Range(0, 7).Select(i => i.ToString()), items.Select(i => i.GetComponent<UILabel>().text));
		// Seven items show entries 0 to 6, 50 apart from y = 75, so item 3 is at 75 - 150 = -75.
		Assert.Equal(75 - 50 * 3, items[3].transform.position.y);

		list.scrollView.transform.position = new Vector3(0, 150, 0);
		Engine.Frame();
		// After the view moves up 150, entry 0 still shows, entry 1 no longer does, and 7 now
		// does.
		Assert.Equal(new[] { "0", "2", "3", "4", "5", "6", "7" }, list.getVisualItems().Select(i => i.GetComponent<UILabel>().text));
	}

	[Fact]
	public void APoolHandsOutThePrototypeFirstThenClonesRecyclesAndResetsThem()
	{
		GameObject parent = new GameObject("Parent");
		GameObject prototype = Host.Child(parent.transform, "Proto", new Vector3(5, 5, 0));
		prototype.transform.localScale = new Vector3(2, 2, 2);
		// The prototype is deactivated at once and handed out first. Later objects are clones
		// under the same parent with its local position and scale.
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
		// A recycled object is deactivated and is the next one handed out; recycleAll returns both
		// objects to the unused list.
		pool.recycle(first);
		Assert.False(first.activeSelf);
		Assert.Same(first, pool.getObject());
		pool.recycleAll();
		Assert.Empty(pool.getUsingObjs());
		Assert.Equal(2, pool.getUnusingObjs().Count);

		// With Reset.Default a new object gets Vector3.one, not the prototype's scale of 2;
		// extend(3) makes three unused objects up front.
		GGameObjectPool plain = new GGameObjectPool(prototype, false).setParent(parent.transform).setReset(GGameObjectPool.Reset.Default).extend(3);
		Assert.Equal(3, plain.getUnusingObjs().Count);
		Assert.Equal(Vector3.one, plain.getObject().transform.localScale);
	}
}
