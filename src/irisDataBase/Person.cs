namespace irisDataBase
{
    /// <summary>
    /// person 表的一行；虹膜特征码为 Base64 文本
    /// </summary>
    public class Person
    {
        public string id;
        public string name;
        public string left_code;
        public string right_code;
        public int permission;
    }
}
