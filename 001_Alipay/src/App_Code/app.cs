/// <summary>接口权限位</summary>
public class app
{
    public const long ApiLifeSearch = 32;
}
