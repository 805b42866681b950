namespace WcfService1 {
    /// <remarks/>
    [System.Runtime.Serialization.DataContractAttribute(Name="FileListModel", Namespace="http://schemas.datacontract.org/2004/07/WcfService1")]
    public class FileListModel : object {
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Id { get; set; }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName { get; set; }
    }
}
