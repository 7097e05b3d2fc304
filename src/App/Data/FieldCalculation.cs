#if ADONET20
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace App.Data{
  #region Value类
  //这个类用来存储一个在流计算量中的一个值，它自动分析这个值应该存储在哪一个成员中。
  internal class Operand
  {
  
    #region Value类 成员变量
    //Value 设置的变量类型
    private Type valueType ;
    //是否是整数
    private bool isInteger;
    //是否时间类型
    private bool isDateTime;
    //是否是小数
    private bool isDecimal;
    //是否是实数
    private bool isDouble;
    //是否是文本
    private bool isString;
    private object value ;
    #endregion
	
    #region Value类 构造函数
    //赋值的构造函数
    internal Operand(object val,Type type)
    {
      SetValueWithType(val,type);
    }
    //赋值的构造函数，根据当前对象的类型决定值的类型
    internal Operand(object val)
    {
      SetValue(val);
    }
    #endregion
    #region Value类 成员函数
    //给Value传值
    internal  void SetValue(object c)
    {
      SetValueWithType(c,c.GetType());
    }
    internal  void SetValueWithType(object c,Type d)
    {
      //一个用来映射类型枚举值的Hash表
      if(TypeCodes.ByTypeName == null)
      {
        System.Collections.Hashtable h =new System.Collections.Hashtable(34,0.5f);
        h.Add("System.DBNull",	0);
        h.Add("System.Boolean",	1);
        h.Add("System.Byte",	2);
        h.Add("System.Char",	3);
        h.Add("System.Int16",	4);
        h.Add("System.Int32",	5);
        h.Add("System.Int64",	6);
        h.Add("System.SByte",	7);
        h.Add("System.UInt16",	8);
        h.Add("System.UInt32",	9);
        h.Add("System.UInt64",	10);
        h.Add("System.DateTime",	11);
        h.Add("System.Decimal",	12);
        h.Add("System.Double",	13);
        h.Add("System.Single",	14);
        h.Add("System.String",	15);
        TypeCodes.ByTypeName = h;
      }
      
      value = c == null ? Convert.DBNull:c;

      #region 再判断c的类型，将其值赋到适当的变量中
      if(valueType != d || (value != Convert.DBNull && value.GetType() != valueType))
      {
        isInteger = isDateTime = isDecimal = isDouble = isString = false;
        object code = d.FullName == null ? null : TypeCodes.ByTypeName[d.FullName];
        if(code == null)
          throw new ExpressionException(MessageStrings.AggregateTypeNotSupported + d.FullName);
        switch((int)code)
        {
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
					case 7:
					case 8:
					case 9:
					case 10:
            valueType = typeof(Int64);
            if(c != null && value.GetType() != valueType)
              value = Convert.ToInt64(value);
            isInteger = true;
            break;
					case 13:
					case 14:
            valueType = typeof(double);
            if(c != null && value.GetType() != valueType)
              value = Convert.ToDouble(value);
            isDouble = true;
            break;
					case 15:
            valueType = typeof(string);
            if(c != null && value.GetType() != valueType)
              value = Convert.ToString(value);
            isString = true;
            break;
					case 12:
            valueType = typeof(decimal);
            if(c != null && value.GetType() != valueType)
              value = Convert.ToDecimal(value);
            isDecimal = true;
            break;
					case 11:
            valueType = typeof(DateTime);
            if(c != null && value.GetType() != valueType)
              value = Convert.ToDateTime(value);
            isDateTime = true;
            break;
          case 0:
            //c是空
            value = Convert.DBNull;
            break;
          default:
            throw new ExpressionException(MessageStrings.AggregateTypeNotSupported + d.FullName);
        }
      }
      #endregion
    }
    #region 根据流节点操作的类型不同，来判断它的值和哪个值有关
    internal static Type GetResultType(DataTypeCode c,Type d)
    {
      Operand ret;
      switch(c)
      {
        case DataTypeCode.Sum:
        case DataTypeCode.StDev:
        case DataTypeCode.Var:
          //声明类型
          ret = new Operand(null,d);
          return ret.valueType;

        case DataTypeCode.Avg:
        case DataTypeCode.Min:
        case DataTypeCode.Max:
          //依所操作的值来定
          return d;
        case DataTypeCode.Count:
          //这是一个常数，它的值可能是null
          return typeof(int);
        default:
          return d;
      }
    }
    #endregion
    #region 一些算术操作以及判断
    //Val=Val+c,如果不同类型，将c转变为当前类型
    internal  void Add(Operand c) 
    {//+                    
      if( value==Convert.DBNull)
      {
        SetValue(c.Value);
      }
      else if( isInteger)
      { 
        value = Convert.ToInt64( value)+ Convert.ToInt64( c.Value);
      }
      else if( isDecimal)
      {
        value = Convert.ToDecimal( value)+ Convert.ToDecimal( c.Value);
      }
      else if(isDouble)
      {
        value = Convert.ToDouble( value)+ Convert.ToDouble( c.Value);
      }
      else throw new ExpressionException(MessageStrings.AdditionTypeNotSupported + value.GetType().FullName);
    }
    
    //-
    internal  void Subtract(Operand c) 
    {//-                    
      if(isInteger)
      { 
        value = Convert.ToInt64( value)-Convert.ToInt64( c.Value);
      }
      else if( isDecimal)
      {
        value = Convert.ToDecimal( value)-Convert.ToDecimal( c.Value);
      }
      else if(isDouble)
      {
        value = Convert.ToDouble( value)-Convert.ToDouble( c.Value);
      }
      else 
        throw new ExpressionException(MessageStrings.SubtractionTypeNotSupported + value.GetType().FullName);
    }
    internal  void AccumulateSquare(Operand c) 
    {
      if( value==Convert.DBNull)
        SetValueWithType(0,valueType);
      if( isInteger)
      { 
        value = Convert.ToInt64( value)+Convert.ToInt64( c.Value)*
          Convert.ToInt64( c.Value);
      }
      else if( isDecimal)
      {
        value = Convert.ToDecimal( value)+Convert.ToDecimal(
          c.Value)*Convert.ToDecimal( c.Value);
      }
      else if(isDouble)
      {
        value = Convert.ToDouble(value)+Convert.ToDouble( c.Value)*
          Convert.ToDouble( c.Value);
      }
      else throw new ExpressionException(MessageStrings.AdditionTypeNotSupported + value.GetType().FullName);
    }
    //++
    internal  void Increment() 
    {
      if(value==Convert.DBNull)
      {
        SetValueWithType(1,valueType);
      }
      else if( isInteger)
      { 
        value = Convert.ToInt64( value)+ ((Int64)1);
      }
      else if( isDecimal)
      {
        value = Convert.ToDecimal( value)+ ((Decimal)1);
      }
      else if(isDouble)
      {
        value = Convert.ToDouble( value)+1;
      }
      else 
        throw new ExpressionException(MessageStrings.AdditionTypeNotSupported + value.GetType().FullName);
    }
    //--
    internal  void Decrement() 
    {
      if(value==Convert.DBNull)
      {
        SetValueWithType(-1,valueType);
      }
      else if( isInteger)
      { 
        value = Convert.ToInt64(value)-((Int64)1);
      }
      else if( isDecimal)
      {
        value = Convert.ToDecimal(value)-((Decimal)1);
      }
      else if(isDouble)
      {
        value = Convert.ToDouble(value)-1;
      }
      else 
        throw new ExpressionException(MessageStrings.SubtractionTypeNotSupported + value.GetType().FullName);
    }
    //*
    internal  void Multiply(Operand c) 
    {
      if( isInteger)
      { 
        value = Convert.ToInt64( value)*Convert.ToInt64( c.Value);
      }
      else if( isDecimal)
      {
        value = Convert.ToDecimal( value)*Convert.ToDecimal( c.Value);
      }
      else if(isDouble)
      {
        value = Convert.ToDouble( value)*Convert.ToDouble( c.Value);
      }
      else 
        throw new ExpressionException(MessageStrings.MultiplicationTypeNotSupported + value.GetType().FullName);
    }
    internal  void Divide(Operand c) 
    {
      if( isInteger)
      { 
        value = Convert.ToInt64( value)/Convert.ToInt64( c.Value);
      }
      else if( isDecimal)
      {
        value = Convert.ToDecimal( value)/Convert.ToDecimal( c.Value);
      }
      else if(isDouble)
      {
        value = Convert.ToDouble( value)/Convert.ToDouble( c.Value);
      }
      else throw new ExpressionException(MessageStrings.DivisionTypeNotSupported + value.GetType().FullName);
    }
    //比较当前值与c，相等时返回0，小则返回负数，大则返回正数,值不可比较抛出错误
    internal  int CompareTo2(Operand c) 
    {
      if(value == Convert.DBNull)
      {
        //有引用空值
        if( c.Value != Convert.DBNull)
          return -1;
        else return 0;
      }
      
      if( c.Value == Convert.DBNull)
        return 1;
      if( isInteger)
        return Convert.ToInt64(value).CompareTo( Convert.ToInt64(c.Value));
      else if( isDateTime)
        return Convert.ToDateTime(value).CompareTo( Convert.ToDateTime(c.Value));
      else if(isDecimal)
        return Convert.ToDecimal(value).CompareTo( Convert.ToDecimal(c.Value));
      else if(isDouble)
        return Convert.ToDouble(value).CompareTo( Convert.ToDouble(c.Value));
      else if(isString)
        return Convert.ToString(value).CompareTo(Convert.ToString(c.Value));
      else throw new ExpressionException(MessageStrings.ComparisonTypeNotSupported + value.GetType().FullName);
    }
    
    //设定当前值
    internal  void AssignFrom(Operand c) 
    {
      SetValueWithType(c.Value,valueType);
    }
    
    internal  void UpdateVariance(Operand c,Operand d) {
      Operand v_d=new Operand(d.Value);
      v_d.Multiply( v_d);
      v_d.Divide(c);
      Subtract(v_d);
      
      Operand v_c=new Operand(c.Value);
      v_c.Decrement();
      Divide(v_c);
    }
    
    internal void SquareRoot()
    {
      if( isInteger)
        value = (Int64)Math.Sqrt(Convert.ToDouble( value));
      else if( isDecimal)
        value= (Decimal)Math.Sqrt((Double)Convert.ToDouble( value));
      else if(isDouble)
        value = (Double)Math.Sqrt(Convert.ToDouble( value));
      else throw new ExpressionException(MessageStrings.SquareRootTypeNotSupported + value.GetType().FullName);
    }

    #endregion 
    #endregion
	
    #region Value类的Value属性
    //将一个类型的对象返回
    internal object Value
    {
      get
      {
        return value;
      }
    }//end Value
    #endregion
  }//end Value
  #endregion
  #region Calculation类
  //Calculation类简述
  //这个类是所有运算类的基类，当从节点得到流运算信息时将初始化它的子类
  internal abstract class CalculationBase : IRowCalculation
  {
    #region Calculation类成员变量
    protected DependencyTracker dependencies;	//当前CalculationCollection使用 的依赖类
    internal abstract void Recalculate();
    internal abstract bool MatchesCondition(int row);	//这个变量变示是否修改字段值或是单元值，这个变量的值将通过条件中的计算
    internal abstract bool ApplyToRow(int row);	//子类必需重写这个函数
    //这个变量是用来存储结果输出字段或表的信息的，它们将通过这些字段计算出结果
    protected System.Collections.ArrayList resultFields = new System.Collections.ArrayList();
    protected System.Collections.ArrayList sourceFields = new System.Collections.ArrayList();
    #endregion

    #region Calculation类构造函数
    internal CalculationBase (DependencyTracker dependence)
    {//构造函数
      dependencies = dependence;
      dependencies.AddValidator(this);
    }//end构造函数
    #endregion
  
    #region Calculation类的成员函数
    //关联对象
    internal void AddResultField(BaseField c) 
    {
      resultFields.Add(c);	//结果字段
    }
    internal void AddSourceField(BaseField c)//输入字段
    {
      sourceFields.Add(c);	//输入字段，用事计算结果
      dependencies.AddDependentRowset(c.Rowset);	//设置这个字段所在的表被这个expression依赖
      dependencies.AddDependentRowset(c.TargetRowset);	//设置这个字段所在的视图被expression依赖
    }

    #region IResolve成员
    //检查行是否在节点的依赖关系集合中
    bool IRowCalculation.HandleRowChanged(int row)		
    {
      return dependencies.ValidateRow(row);
    }
    //只要操作的行在行集合中，它将进行值的更新
    bool IRowCalculation.CalculateRow(int row)
    {
      if(MatchesCondition(row)&&ApplyToRow(row))	//检查筛选条件
        return true;

      return false;
    }
    //设定一行在更新集合中
    void IRowCalculation.InterestingRowNosChanged(int row)
    {
      dependencies.MarkRowPending(row);
    }
    int IRowCalculation.GetColumnOrdinal()
    { 
      return dependencies.ColumnIndex;
    }
    #endregion

    //返回节点的依赖关系对象
    internal BaseRowset RowSet 
    { 
      get 
      { 
        return dependencies.DependentRowset; 
      }
    }
    #endregion
  }//end Calculation类
  #endregion
	
  #region ExprCalculation类
  //ExprCalculation类简述
  //这个类由Calculation类继承，通过表达式和条件表达式来计算结果字段的值
  internal class FieldCalculator : CalculationBase
  {
    #region ExprCalculation类成员变量
    protected BaseField resultField;
    protected RowExpressionEvaluator expression;
    protected RowExpressionEvaluator conditionExpression;

    internal override void Recalculate()
    {
      expression.Resolve();
      if(conditionExpression!=null)
        conditionExpression.Resolve();
      
      resultFields.Clear();
      resultFields.Add(resultField);
      sourceFields.Clear();
      foreach(ExpressionTermBase c in expression.Terms)
        if(c is AggregateTermResolver)
        {
          AddSourceField(((AggregateTermResolver)c).ColumnField);
        }
      if(conditionExpression!=null)
        foreach(ExpressionTermBase c in conditionExpression.Terms)
          if(c is AggregateTermResolver)
            AddSourceField(((AggregateTermResolver)c).ColumnField);
    }
    #endregion

    #region ExprCalculation类的构造函数
    //评估的参数：
    //目标字段、计算表达式，条件表达式（作为当前所在行的依赖关系输出）
    internal FieldCalculator (BaseField resultField,ExpressionEvaluatorBase exp,ExpressionEvaluatorBase condExp,DependencyTracker dependence):base(dependence)
    {
      this.resultField=resultField;
      expression = new RowExpressionEvaluator(exp,dependencies.DependentRowset);
      //如果条件表达式不为空的情况下作转换
      if(condExp!=null)
        conditionExpression = new RowExpressionEvaluator(condExp,dependencies.DependentRowset);
      this.resultField.AddWatcher(this);
    }
    #endregion

    #region ExprCalculation类的成员函数
    //条件表达式为真则满足
    internal override bool MatchesCondition(int row)
    {
      if(conditionExpression == null)
        return true;
      else return conditionExpression.ComputeBool(row);
    }
    //将计算好的结果更新字段值
    internal override bool ApplyToRow(int row)
    {
      //取得计算的值
      object value= expression.Compute(row);
      resultField.Set(
        row,value,RowSet,(RowProxy)RowSet.Rows[row],resultField,false);		
      return true;
    }
    #endregion
  }//end ExprCalculation类
	#endregion

  #region FieldCalculationInfo class
  ///<ags>字段计算信息类</ags>
  public class FieldCalculationInfo
  {
    private string expression = "";
    private string condition = "";
    private bool fireEvent = false;
    
    ///<ags>计算的公式</ags>
    [XmlAttribute() ]
    [DefaultValue("")  ]
    public string Expression
    { get { return expression; } set { expression = value; } }
    ///<ags>计算的筛选条件</ags>
    [XmlAttribute() ]
    [DefaultValue("")  ]
    public string Condition
    { get { return condition; } set { condition = value; } }

    ///<ags>是否激发计算后的单行OnCellChanged事件</ags>
    [DefaultValue(false  ) ]
    [XmlAttribute()]
    public bool FireEvent
    { get { return fireEvent; } set { fireEvent = value; } }
  }
  #endregion

  #region FieldCalculationCollection Collection
  ///<ags>字段计算信息集合</ags>
  public class FieldCalculationCollection:System.Collections.CollectionBase
  {
    /// <summary>
    /// 索引属性
    /// </summary>
    public FieldCalculationInfo this[int index]
    { get { return (FieldCalculationInfo)List[index]; }}
    /// <summary>
    /// 将计算信息添加到数据集合中
    /// </summary>
    public void Add(FieldCalculationInfo calculation)
    { List.Add(calculation); }

    ///<ags>在集合的指定位置插入计算信息</ags>
    [EditorBrowsable(EditorBrowsableState.Never ) ]
    public void Insert(int index, FieldCalculationInfo calculation)
    { List.Insert(index,calculation); }

    ///<ags>移除指定的计算信息</ags>
    [EditorBrowsable(EditorBrowsableState.Never ) ]
    public void Remove(FieldCalculationInfo calculation)
    { List.Remove(calculation); }
  }
  #endregion

  #region CustomCalculation类
  internal class FieldEventCalculator : FieldCalculator
  {
    internal bool fireEvent;
    internal FieldEventCalculator (BaseField @field,DependencyTracker dependence,FieldCalculationInfo info)
      :	base(@field,new DataExpression(info.Expression,@field.DataType),info.Condition==""?null:new DataExpression(info.Condition,typeof(bool)),dependence)
    {
      fireEvent = info.FireEvent;
      if(fireEvent)
        dependencies.Enabled = false;
    }
    internal override bool ApplyToRow(int row)
    {
      object value= expression.Compute(row);
      if(fireEvent)
      {
        if(!value.Equals(resultField.GetValueAt(row,false,DataRowVersionEnum.Current,false,true)))	
        {
          RowProxy o = (RowProxy)resultField.Rowset.Rows[row];
          ActionItem changeEvent = new FieldValueAction(o,resultField.Ordinal,value,ActionPhase.eCellvalue);
          changeEvent.Execute();
        }
      }
      else
      {
        resultField.Set(row,value,RowSet,(RowProxy)RowSet.Rows[row],resultField,false);
      }

      return true;
    }
  }
  #endregion

  #region FieldCalculationManager class
  internal class FieldCalculators : System.Collections.CollectionBase
  {
    private BaseField @field;
    protected DependencyTracker dependencyTracker;//当前CalculationCollection使用 的依赖类
    private System.Collections.ArrayList calculationInfos = new System.Collections.ArrayList();

    internal FieldCalculators(BaseField field)
    {
      this.@field = @field;
      dependencyTracker = new DependencyTracker(@field.Rowset);
    }
    //初始化自定义字段的计算列表
    internal void RebuildCalculators()
    {
      Clear();
      foreach(FieldCalculationInfo info in calculationInfos)
      {
        List.Add(new FieldEventCalculator(@field,dependencyTracker,info));
      }

    }
    internal void RecalculateAll()
    {
      foreach(FieldEventCalculator calc in List)
      {
        calc.Recalculate();
      }
    }
    ///<ags>向当前集合中添加一个计算信息</ags>
    public void AddCalculationInfo(FieldCalculationInfo info)
    {
      calculationInfos.Add(info);
    }

  }
  #endregion
}//end namespace
#endif
