/*
 * Keeps the minimap image on the map's current texture and moves the player icon to the walker's
 * normalized position.
 */
using Dungeon;
using UnityEngine;
using UnityEngine.UI;

public class MinimapDrawer : MonoBehaviour
{
    public float playerPosMod = 20f;

    public WalkControl player;
    public DungeonMap map;
    public RawImage image;
    
    public Transform playerIcon;

    private Vector2 lastPos;

    void Start ()
    {
        // An extreme starting value, so the first Update places the icon for any ordinary
        // position.
        lastPos = new Vector2Int(int.MinValue, int.MinValue);
    }

	void Update () 
	{
		if (map.miniMapTexture != image.texture)
		{
			image.texture = map.miniMapTexture;
		}
        

	    Vector2 pos = player.normalizedPosition;

        if (pos != lastPos)
        {
            lastPos = pos;
            // For example, normalized (0.5, 0.25) with playerPosMod 20 puts the icon at (10, 5).
            playerIcon.localPosition = new Vector3(pos.x, pos.y) * playerPosMod;
        }

	}
}
