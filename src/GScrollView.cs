using UnityEngine;
using System.Collections.Generic;

// Auto add the required component
[RequireComponent( typeof( GTouchScroll ) )]
public class GScrollView : MonoBehaviour {

	/// <summary>
	/// A visual item that can describe itself visually and store data.
	/// </summary>
	public abstract class MonoVisualItem : MonoBehaviour{
		
		/// <summary>
		/// The item height.
		/// </summary>
		public abstract float getItemLocalHeight();
		
		/// <summary>
		/// The top anchor (Local initial position y).
		/// </summary>
		public abstract float getItemLocalTopY();
		
		/// <summary>
		/// Position itself. Re-adjust the y value by the scroll algorithm. In most case you just need to do position y.
		/// </summary>
		public abstract void setItemLocalTopY( float y );

		/// <summary>
		/// Sets the item data.
		/// </summary>
		/// <param name="data">Data.</param>
		public abstract void setItemData( object data );
	}

	/// <summary>
	/// Prototype item.
	/// </summary>
	public MonoVisualItem prototypeItem;

	/// <summary>
	/// Default items that may be an item type.
	/// </summary>
	public MonoVisualItem[] defaultItems;

	/// <summary>
	/// The item space.
	/// </summary>
	public float itemSpace;
	/// <summary>
	/// The additional visual.
	/// </summary>
	public float additionVisual;
	/// <summary>
	/// The additional height.
	/// </summary>
	public float additionHeight;
	

	/// <summary>
	/// The initial position of the out of scroll area.
	/// </summary>
	private Vector3 localStart;
	/// <summary>
	/// The item pool.
	/// </summary>
	private List<MonoVisualItem> _itemPool;

	/// <summary>
	/// The item pool.
	/// </summary>
	private List<MonoVisualItem> itemPool{
		get{
			if(this._itemPool ==null){
				this._itemPool = new List<MonoVisualItem>();
				for( int i=0; i<this.defaultItems.Length; ++i){ 
					defaultItems[i].gameObject.SetActive(false);
					this._itemPool.Add( this.defaultItems[i] );
				}

				this.prototypeItem.gameObject.SetActive(false);
				this._itemPool.Add( this.prototypeItem );
				this.localStart = this.prototypeItem.transform.localPosition;
			}
			
			return this._itemPool;
		}
	}

	/// <summary>
	/// The item list that is displaying.
	/// </summary>
	private List<MonoVisualItem> _itemList;

	/// <summary>
	/// The item list.
	/// </summary>
	private List<MonoVisualItem> itemList{
		get{
			if(this._itemList ==null){
				this._itemList = new List<MonoVisualItem>();
			}

			return this._itemList;
		}
	}

	/// <summary>
	/// The scrollable.
	/// </summary>
	private GTouchScroll _scroll;
	/// <summary>
	/// The touch script.
	/// </summary>
	private GTouchScroll scroll{
		get{
			if(this._scroll==null){
				_scroll = this.GetComponent<GTouchScroll>();
				_scroll.scrollAxisY = true;
			}
			return this._scroll;
		}
	}

	/// <summary>
	/// Gets the parent if possible. Otherwise return child.
	/// </summary>
	/// <returns>The parent.</returns>
	/// <param name="child">Child.</param>
	private static Transform getParent( Transform child ){
		return child.parent != null ? child.parent : child;
	}

	/// <summary>
	/// Gets the size of the scroll view.
	/// </summary>
	/// <returns>The size of the scroll view.</returns>
	private Vector2 getTouchSize(){
		if(this.scroll.useCollider && this.scroll.touchCollider!=null){
			return new Vector2( this.scroll.transform.lossyScale.x==0 ? 0 : this.scroll.touchCollider.bounds.size.x / this.scroll.transform.lossyScale.x , 
			                   this.scroll.transform.lossyScale.y==0 ? 0 : this.scroll.touchCollider.bounds.size.y / this.scroll.transform.lossyScale.y );
		}
		return this.scroll.touchSize;
	}

	/// <summary>
	/// Gets the origin of the scroll view.
	/// </summary>
	/// <returns>The origin of the scroll view.</returns>
	private Vector2 getTouchOrigin(){
		if(this.scroll.useCollider && this.scroll.touchCollider!=null){
			return new Vector2( this.scroll.transform.lossyScale.x==0 ? 0 : this.scroll.touchCollider.bounds.center.x / this.scroll.transform.lossyScale.x , 
			                   this.scroll.transform.lossyScale.y==0 ? 0 : this.scroll.touchCollider.bounds.center.y / this.scroll.transform.lossyScale.y );
		}
		return this.scroll.touchOrigin;
	}

	/// <summary>
	/// Update.
	/// </summary>
	void Update () {
		// anchor position
		Rect localArea = this.scroll.getTouchRange ();
		switch( this.scroll.touchAlign ){
			case GTouch.Align.TopLeft:
			case GTouch.Align.TopCenter:
			case GTouch.Align.TopRight:
				this.scroll.scrollOrigin = new Vector2( this.scroll.scrollOrigin.x , 0 );
				break;
			case GTouch.Align.MidLeft:
			case GTouch.Align.MidCenter:
			case GTouch.Align.MidRight:
				this.scroll.scrollOrigin = new Vector2( this.scroll.scrollOrigin.x , -this.scroll.scrollSize.y*0.5f + localArea.height*0.5f );
				break;
			case GTouch.Align.BotLeft:
			case GTouch.Align.BotCenter:
			case GTouch.Align.BotRight:
				this.scroll.scrollOrigin = new Vector2( this.scroll.scrollOrigin.x , -this.scroll.scrollSize.y + localArea.height );
				break;
		}

		// top y
		float worldTouchTopY = this.transform.TransformPoint( new Vector3( localArea.x , localArea.y , 0 ) ).y;
		
		// visual height
		float worldTouchVisualHeight = localArea.height * this.scroll.transform.lossyScale.y;
		
		// addition visual
		float worldAdditionVisual = this.additionVisual * this.scroll.transform.lossyScale.y;
		
		// world visual top
		float worldVisualTop = worldTouchTopY + worldTouchVisualHeight + worldAdditionVisual;
		
		// world visual bot
		float worldVisualBot = worldTouchTopY - worldAdditionVisual;
		
		for( int i=0; i<this.itemList.Count; ++i){
			
			float itemTop = getParent(this.itemList[i].transform).TransformPoint(new Vector3( 0 , this.itemList[i].getItemLocalTopY() , 0 ) ).y;

			float itemVisualHeight = this.itemList[i].getItemLocalHeight() * this.itemList[i].transform.lossyScale.y;

			bool isShow = true;
			if( itemTop - itemVisualHeight > worldVisualTop )
				isShow = false;
			else if( itemTop  < worldVisualBot)
				isShow = false;
							
			if(isShow != this.itemList[i].gameObject.activeSelf)
				this.itemList[i].gameObject.SetActive( isShow );
		}
	}


	public void setItemData( object[] datas ){
		
		if(this.prototypeItem == null)
			return;
		
		// clear list
		for( int i=0; i<this.itemList.Count; ++i ){
			this.itemList[i].gameObject.SetActive(false);
		}
		this.itemList.Clear();
		
		this.prototypeItem.gameObject.SetActive(false);
		
		float visualHeight = 0; // visual height
		
		for( int i=0; i<datas.Length; ++i){
			MonoVisualItem item;
			if(i<this.itemPool.Count){
				item = this.itemPool[i];
			}
			else{
				GameObject obj = GameObject.Instantiate( this.prototypeItem.gameObject );
				obj.transform.SetParent( this.prototypeItem.transform.parent );
				obj.transform.localScale = this.prototypeItem.transform.localScale;
				obj.transform.localEulerAngles = this.prototypeItem.transform.localEulerAngles;
				obj.transform.localPosition = this.prototypeItem.transform.localPosition;
				item = obj.GetComponent<MonoVisualItem>();
				this.itemPool.Add( item );
			}

			// data initial
			item.gameObject.SetActive(true);
			item.setItemData( datas[i] );

			// start!
			if(i == 0){
				item.transform.localPosition = this.localStart;
			}else{
				item.setItemLocalTopY( this.itemPool[0].getItemLocalTopY() - visualHeight );
			}
			visualHeight += item.getItemLocalHeight();
			if(i < datas.Length-1)
				visualHeight += this.itemSpace;
			this.itemList.Add(item);
		}
		
		// final height
		visualHeight += this.additionHeight;
		
		// scroll area
		Vector2 scrollSizeByItems = getTouchSize();
		this.scroll.scrollSize = new Vector2( scrollSizeByItems.x , visualHeight );
		this.scroll.setAnchorPoint( 0 , 0 );
	}

	/// <summary>
	/// Gets the visual items that is displaying.
	/// </summary>
	/// <returns>The visual items.</returns>
	public GameObject[] getVisualItems(){
		
		GameObject[] objs = new GameObject[ this.itemList.Count ];
		for( int i=0; i<objs.Length; ++i){
			objs[i] = itemList[i].gameObject;
		}
		return objs;
	}

}
