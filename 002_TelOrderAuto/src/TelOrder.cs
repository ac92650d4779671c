/// <summary>
/// Row data for one top-up order. Money is held as a whole-number string after being rounded on
/// load. Only callbackurl, statu and serialno are filled in by the callback loop.
/// </summary>
public class TelOrder
{
    /// <summary>
    /// 订单ID
    /// </summary>
    public string id { get; set; }

    /// <summary>
    /// 运营商
    /// </summary>
    public string operators { get; set; }

    /// <summary>
    /// 所属省份
    /// </summary>
    public string province { get; set; }

    /// <summary>
    /// 客户端交易流水号
    /// </summary>
    public string orderno { get; set; }

    /// <summary>
    /// 流水号
    /// </summary>
    public string serialno { get; set; }

    /// <summary>
    /// 合作商订单号
    /// </summary>
    public string apino { get; set; }

    /// <summary>
    /// 充值金额
    /// </summary>
    public string money { get; set; }

    /// <summary>
    /// 充值手机
    /// </summary>
    public string telno { get; set; }

    /// <summary>
    /// 分销商
    /// </summary>
    public string user { get; set; }

    /// <summary>
    /// 充值通道
    /// </summary>
    public string api { get; set; }

    /// <summary>
    /// 完整通道信息
    /// </summary>
    public string apiall { get; set; }

    /// <summary>
    /// 回复URL
    /// </summary>
    public string callbackurl { get; set; }

    /// <summary>
    /// 订单状态
    /// </summary>
    public string statu { get; set; }

    /// <summary>
    /// 订单成本
    /// </summary>
    public decimal price { get; set; }

    /// <summary>
    /// 返利成本
    /// </summary>
    public decimal fanli { get; set; }
}
