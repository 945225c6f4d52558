// Stand-in for the game's chest: its inventory, saved to the ZDO by the owner whenever it changes.
using System.Linq;
using UnityEngine;

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public GameObject m_open;
    public GameObject m_closed;
    public bool m_checkGuardStone;
    private Inventory m_inventory;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_width, m_height);
        m_inventory.m_onChanged += OnContainerChanged;
    }

    public Inventory GetInventory() => m_inventory;

    public string GetHoverText() => Localization.instance.Localize(m_name + "\n[<color=yellow><b>E</b></color>] $piece_container_open");

    private void OnContainerChanged()
    {
        if (m_nview.IsOwner()) Save();
    }

    /// <summary>Writes the contents to the ZDO.</summary>
    private void Save() =>
        m_nview.GetZDO().Set("items", string.Join(",", m_inventory.GetAllItems().Select(i => i.m_shared.m_name + ":" + i.m_stack)));
}
