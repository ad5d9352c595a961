/// <summary>
/// Carries the settings that GPImage reads when building an image: load address, image offset and a
/// CHOptions instance of its own. Defaults are a load address of 0x40200800, NAND memory and offset
/// 0. The CHOptions object is separate from the one a ConfigurationHeaderBase owns, so the two must
/// be set apart. GPImage does not read MemoryType.
/// </summary>
public class UserOptions
{
    public enum DeviceType
    {
        NAND,
        OneNAND,
        NOR
    }

    private uint loadAddress = 0x40200800;
    public uint LoadAddress
    {
        get
        {
            return loadAddress;
        }
        set
        {
            loadAddress = value;
        }
    }

    private DeviceType memoryType = DeviceType.NAND;
    public DeviceType MemoryType
    {
        get
        {
            return memoryType;
        }
        set
        {
            memoryType = value;
        }
    }

    private uint imageOffset = 0;
    public uint ImageOffset
    {
        get
        {
            return imageOffset;
        }
        set
        {
            imageOffset = value;
        }
    }

    private CertificateSerialize.CHOptions chOptions = new CertificateSerialize.CHOptions();
    public CertificateSerialize.CHOptions CHOptions
    {
        get
        {
            return chOptions;
        }
        set
        {
            chOptions = value;
        }
    }
}
