/*
 * Editor asset for a toy, holding its id, a name field and an image. The display name comes from
 * Translation.Get using a term built from the id, so id "Ball" gives "Toys/Ball/Name".
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Toy Item.asset", menuName = "KittyKeeper/ToyItems/Toy")]
public class ToyItem : ScriptableObject
{
    [SerializeField]
    private string toyId;

    [SerializeField]
    private string toyName;

    [SerializeField]
    private Sprite image;
    public string ToyId { get { return toyId; } }
    public string NameTerm { get { return string.Format("Toys/{0}/Name", toyId); } }
    public string Name { get { return Translation.Get(NameTerm); } }
    public Sprite Image { get { return image; } }
}
