/*
 * Shows one entry in a list of players: Set fills in the name and stores the address, and a click
 * hands that address to the cached LANSetupAdvanced's Accept. Clicks on the local player's own
 * entry do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ActivePlayerTemplate : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private Text displayName;
    [SerializeField] private Text challangeButton;
    private string address;
    private bool isMine;

    private LANSetupAdvanced setup;

    void Start()
    {
        setup = GameManager.instance.gameInstances.lanSetupAdvanced;
    }

    public void Set(string _displayName, string _address, bool _isMine)
    {
        displayName.text = _displayName;
        address = _address;
        isMine = _isMine;
        // Own entries get a gray button, and the others get the game's color.
        challangeButton.color = isMine ? Color.gray : GameManager.instance.color;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isMine)
        {
            return;
        }

        setup.Accept(address);
    }
}
