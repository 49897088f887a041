/*
 * While selected in the editor, the -65535 sentinel first copies the renderer's sortingOrder into
 * depth; otherwise depth is written to it. With recursively set, depth then goes to every renderer
 * in the children, inactive ones included.
 */
using UnityEngine;

public class RendererDepth : MonoBehaviour {

	public bool recursively;
	public int depth = -65535;
	
	private Renderer rendererCache;

	void OnDrawGizmosSelected()
	{
		if( rendererCache == null )
		{
			rendererCache = GetComponent<Renderer>();
		}

		if( rendererCache == null )
		{
			return;
		}

		if( depth == -65535 )
		{
			depth = rendererCache.sortingOrder;
		}
		else
		{
			rendererCache.sortingOrder = depth;
		}

		
		if( recursively )
		{
			Renderer[] rs = GetComponentsInChildren<Renderer>(true);

			for( int i = 0 ; i < rs.Length ; i ++ )
			{
				rs[i].sortingOrder = depth;
			}
		}
	}
}
