using UnityEngine;
using UnityEngine.UI;

// This component holds data for a button that displays a sprite and reports its sprite name when clicked.
[RequireComponent(typeof(Button))]
[RequireComponent(typeof(Image))]
[RequireComponent(typeof(Outline))]
public class ChibSpriteChoiceButton : MonoBehaviour
{
    private string spriteName; // Name of the sprite
    private PlayerJoinUi playerJoinUi; // Reference to the player join menu
    [SerializeField] private Outline outline; // Outline for highlighting

    public void Initialize(string spriteName, PlayerJoinUi playerJoinUi)
    {
        this.spriteName = spriteName;
        this.playerJoinUi = playerJoinUi;
        gameObject.name = spriteName; // PlayerJoinUi highlights the button named after the sprite

        // Retrieve the SpriteSheetAsset using the sprite name
        SpriteSheetAsset spriteSheetAsset = ServiceLocator.Get<ISpriteSheetService>().GetSpriteAsset(spriteName);
        
        // The button keeps its default image unless the asset holds the displayed frame, row 1,
        // column 1.
        if (spriteSheetAsset != null && spriteSheetAsset.sprites != null 
            && spriteSheetAsset.sprites.Length > 1 && spriteSheetAsset.sprites[1].Length > 1)
        {
            GetComponent<Image>().sprite = spriteSheetAsset.sprites[1][1];
        }
        else
        {
            Debug.LogWarning("Sprite asset not found or empty for: " + spriteName);
        }

        // Each call adds another listener, so initializing the same button twice reports the
        // selection twice per click.
        GetComponent<Button>().onClick.AddListener(OnClicked); // Attach click event listener
    }

    void OnClicked()
    {
        playerJoinUi.OnSpriteSelected(spriteName); // Notify player menu of selection
    }

    /// <summary>
    /// Selection is shown only by toggling the outline; the sprite itself is unchanged.
    /// </summary>
    public void SetSelected(bool selected)
    {
        GetComponent<Outline>().enabled = selected;
    }
    
}
