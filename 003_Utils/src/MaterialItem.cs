/*
 * A ScriptableObject asset describing one material: its category, fixed identifiers, description,
 * image name and plural quest wording. Localized text is derived from materialKey as the term root
 * "Hardware/{materialKey}". The name is read from that root plus "/Name", and quest phrases are
 * passed the root plus "/QuestStringName".
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu( fileName = "New Material Item.asset", menuName = "KittyKeeper/MaterialItems/MaterialItem" )]
public class MaterialItem : ScriptableObject
{
    #region Variables
    public enum MaterialCategories
    {
        Normal,
        Special
    }

    [SerializeField]
    private MaterialCategories category;

    [SerializeField]
    [Tooltip( "This is a Unique ID and should not be changed" )]
    private string materialKey;

    /// <summary>
    /// Data serialized under the field name materialName is loaded into id, so existing assets keep
    /// their value.
    /// </summary>
    [SerializeField, FormerlySerializedAs( "materialName" ), Tooltip( "This is a Unique ID and should not be changed" )]
    private string id;
    [SerializeField]
    private string materialDescription;
    [SerializeField]
    private string imageName;

    [SerializeField, Tooltip( "Name for the item used in quest strings, eg: 'Hammer' and 'Hammers'" )]
    private QuestStrings.StringItem questStringName;
    [SerializeField, Tooltip( "Name for the item used in quest strings, eg: 'Hammer' and 'Hammers'" )]
    private PluralStringTerm questRequirements;
    #endregion

    #region Properties
    public MaterialCategories Category
    {
        get
        {
            return category;
        }
    }

    public string MaterialKey
    {
        get
        {
            return materialKey;
        }
    }

    public string ID
    {
        get
        {
            return id;
        }
    }

    /// <summary>
    /// Root of every translation term for this material; changing materialKey changes which
    /// translations are found.
    /// </summary>
    string Term { get { return string.Format( "Hardware/{0}", materialKey ); } }
    public string NameTerm { get { return string.Format( "{0}/Name", Term ); } }
    public string Name { get { return Translation.Get( NameTerm ); } }

    public string MaterialDescription
    {
        get
        {
            return materialDescription;
        }
    }

    public string ImageName
    {
        get
        {
            return imageName;
        }
    }

    /// <summary>
    /// Path under the Hardware folder built from imageName, e.g. "Hardware/" plus the stored image
    /// name.
    /// </summary>
    public string ImageResourcePath
    {
        get
        {
            return "Hardware/" + ImageName;
        }
    }

    PluralStringTerm QuestRequirements { get { return questRequirements; } }
    /// <summary>
    /// Picks the plural form for count from questRequirements and passes the material's
    /// QuestStringName term as the second argument.
    /// </summary>
    public string QuestRequirementForCount( int count )
    {
        return QuestRequirements.GetString( count, string.Format( "{0}/QuestStringName", Term ) );
    }
    #endregion
}
