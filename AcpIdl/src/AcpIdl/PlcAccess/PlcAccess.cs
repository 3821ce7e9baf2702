#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace AcpIdl.PlcAccess {

  #region Enums
  /// <summary>
  ///*
  ///* acpIDL协议中，对plc访问接口
  ///* 包括对某一类（Access_something）的访问和对符号表符号订阅更新(sub_something)      
  ///</summary>
  public enum AccessType {
    /// <summary>
    /// Read is 0, so a request that does not set this field is a read.
    /// </summary>
    [pbr::OriginalName("Read")] Read = 0,
    [pbr::OriginalName("Write")] Write = 1,
  }

  /// <summary>
  ///* 访问响应结果
  ///</summary>
  public enum AccessRst {
    /// <summary>
    /// Unlike the Errors enum, success is 0 here, so an unset result reads as OK.
    /// </summary>
    [pbr::OriginalName("Access_OK")] AccessOk = 0,
    [pbr::OriginalName("Access_Failed")] AccessFailed = 1,
  }

  /// <summary>
  ///*
  ///*代表每个id组（命名空间）；在写接口时，需要在消息中标记组（命名空间）
  ///*特别地：
  ///*ReadWrite是内部PLC数据交互的命名空间
  ///*Query是符号表管理的命名空间
  ///</summary>
  public enum IdGroups {
    /// <summary>
    /// ReadWrite is 0 and is therefore the default group.
    /// </summary>
    [pbr::OriginalName("ReadWrite")] ReadWrite = 0,
    [pbr::OriginalName("Query")] Query = 1,
  }

  /// <summary>
  ///* 符号查询结构对象类型；
  ///* 所有的符号呈树型结构，除PLC提供某个具体的变量外；
  ///* PLC有根、枝、叶三类结构，组成为支持查询机制的符号库树；
  ///*
  ///* 共同点：所有结点都有IDX，即一个无符号整数的索引号，确定该结点在符号的索引号
  ///* 节点名称由TreePath结构组成；
  ///* 任何结点都有父亲结点的IDX，确定自己在这棵树中的位置，根节点此值永远为0
  ///*
  ///*不同点：
  ///* 1根结点：有多子节点列表（根位置的枝结点）
  ///* 2枝结点：1是有多子节点列表，2节点名称需要带父节点IDX
  ///* 3叶节点：1叶节点有PLC具体类型；2节点名称需要带个父IDX
  ///</summary>
  public enum VarQueryNodeType {
    /// <summary>
    ///*根结点
    ///</summary>
    [pbr::OriginalName("root")] Root = 0,
    /// <summary>
    ///*枝结点
    ///</summary>
    [pbr::OriginalName("branch")] Branch = 1,
    /// <summary>
    ///*叶节点
    ///</summary>
    [pbr::OriginalName("leaf")] Leaf = 2,
  }

  #endregion

}

#endregion Designer generated code
