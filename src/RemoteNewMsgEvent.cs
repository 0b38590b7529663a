/*
 * Declares a byte-sized type-tag enumeration and the delegate signatures used for file, order,
 * error, status, execution and general event notifications.
 */
namespace IBosa
{
    internal enum ObjType : byte
    {
        nullType = 0,
        boolType,
        byteType,
        uint16Type,
        uint32Type,
        uint64Type,
        sbyteType,
        int16Type,
        int32Type,
        int64Type,
        charType,
        stringType,
        singleType,
        doubleType,
        decimalType,
        dateTimeType,
        byteArrayType,
        charArrayType,
        otherType
    };



    public delegate void NewXMLMessageEventHandler(string messagelabel);

    /// <summary>
    /// Receives the path of an XML file that finished parsing, before the file is moved.
    /// </summary>
    public delegate void NewFileEventHandler(string fileName);
    public delegate void NewOrderEventHandler(OrderInfo order);
    public delegate void NewErrorHandler(int ibId, int ErrorCode, EventInfo eventInfo);
    public delegate void NewOrderStatusHandler(int ibId, string status, int permId, OrderType curr_type, int curr_Amount, double curr_Price);
    public delegate void NewExecDetailsHandler(int ibId, int shares, double price, string execId);

    public delegate void NewEventHandler(EventInfo eventInfo);
    /// <summary>
    /// Amend handlers get only the identifier and the new quantity, price and type.
    /// </summary>
    public delegate void ModifyOrderEventHandler(long genRefID, int Amount, double Price, OrderType ot);
    /// <summary>
    /// Cancel handlers get only the identifier read from gen_ref_id.
    /// </summary>
    public delegate void CancelOrderEventHandler(long genRefID);

}
