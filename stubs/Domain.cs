// Stand-in for the host framework's domain layer (Syrofen.Domain and Syrofen.Domain.ModelingObjects):
// an in-memory data set loaded from an XML project file and a result schema file, and the numerical
// engine, result data connection and result broker bases that the scheduler domain builds on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Support;

namespace Syrofen.Domain
{
    public interface IDomainDataSet
    {
        int Id { get; }
        DomainDataSetManager DomainDataSetManager { get; }
        IModelingElementManager SupportElementManager(string elementTypeName);
        DomainDataSetType DomainDataSetType();
    }

    /// <summary>
    /// Elements of every type, with their field values, read from the project file; the project
    /// file is the data source, and the schema file gives the result record types.
    /// </summary>
    public class DomainDataSet : IDomainDataSet
    {
        private readonly Dictionary<string, ModelingElementManager> m_managers = new Dictionary<string, ModelingElementManager>();
        private readonly DomainDataSetType m_domainDataSetType;

        public DomainDataSet(string projectFileName, string schemaFileName)
        {
            XElement project = XElement.Load(projectFileName);
            Id = (int)project.Attribute("Id");
            foreach (XElement element in project.Elements("Element"))
            {
                ModelingElement modelingElement = ((ModelingElementManager)SupportElementManager((string)element.Attribute("Type"))).Add((int)element.Attribute("Id"));
                foreach (XElement field in element.Elements("Field"))
                {
                    modelingElement.Values[(string)field.Attribute("Name")] = ParseValue(field.Value.Trim());
                }
            }
            m_domainDataSetType = new DomainDataSetType(schemaFileName);
            DomainDataSetManager = new DomainDataSetManager(new ProjectFileConnection(Path.GetFullPath(projectFileName)));
        }

        public int Id { get; }

        public DomainDataSetManager DomainDataSetManager { get; }

        public IModelingElementManager SupportElementManager(string elementTypeName)
        {
            if (!m_managers.TryGetValue(elementTypeName, out ModelingElementManager manager))
            {
                m_managers[elementTypeName] = manager = new ModelingElementManager();
            }
            return manager;
        }

        public DomainDataSetType DomainDataSetType() => m_domainDataSetType;

        private static object ParseValue(string text)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int integer))
            {
                return integer;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return number;
            }
            if (bool.TryParse(text, out bool flag))
            {
                return flag;
            }
            string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1 && parts.All(part => double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out number)))
            {
                return parts.Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray();
            }
            return text;
        }
    }

    /// <summary>The elements of one type, in id order.</summary>
    public class ModelingElementManager : IModelingElementManager
    {
        private readonly SortedDictionary<int, ModelingElement> m_elements = new SortedDictionary<int, ModelingElement>();

        public HmIDCollection ElementIDs() => new HmIDCollection(m_elements.Keys);

        public IModelingElement Element(int id) => m_elements[id];

        public object GetValue(int id, string fieldName)
        {
            return m_elements.TryGetValue(id, out ModelingElement element) && element.Values.TryGetValue(fieldName, out object value) ? value : null;
        }

        public void SetValue(int id, string fieldName, object value) => Add(id).Values[fieldName] = value;

        internal ModelingElement Add(int id)
        {
            if (!m_elements.TryGetValue(id, out ModelingElement element))
            {
                m_elements[id] = element = new ModelingElement(id);
            }
            return element;
        }
    }

    internal class ModelingElement : IModelingElement
    {
        public ModelingElement(int id)
        {
            Id = id;
        }

        public int Id { get; }

        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
    }

    /// <summary>The result schema: result record types and their field types.</summary>
    public class DomainDataSetType
    {
        private readonly Dictionary<string, ResultRecordType> m_resultRecordTypes = new Dictionary<string, ResultRecordType>();

        public DomainDataSetType(string schemaFileName)
        {
            foreach (XElement recordType in XElement.Load(schemaFileName).Elements("ResultRecordType"))
            {
                m_resultRecordTypes[(string)recordType.Attribute("Name")] = new ResultRecordType(recordType);
            }
        }

        public ResultRecordType ResultRecordType(string resultRecordTypeName) => m_resultRecordTypes[resultRecordTypeName];

        /// <summary>The name of the record type that lists the field.</summary>
        public string ResultRecordTypeNameOf(string fieldTypeName) => m_resultRecordTypes.First(recordType => recordType.Value.HasFieldType(fieldTypeName)).Key;
    }

    public class ResultRecordType
    {
        private readonly Dictionary<string, ResultFieldType> m_fieldTypes = new Dictionary<string, ResultFieldType>();

        internal ResultRecordType(XElement recordType)
        {
            foreach (XElement fieldType in recordType.Elements("FieldType"))
            {
                m_fieldTypes[(string)fieldType.Attribute("Name")] = new ResultFieldType(fieldType);
            }
        }

        public IResultFieldType FieldType(string fieldTypeName) => m_fieldTypes[fieldTypeName];

        internal bool HasFieldType(string fieldTypeName) => m_fieldTypes.ContainsKey(fieldTypeName);
    }

    public interface IResultFieldType
    {
        /// <summary>Column name and type of each column of a collection field.</summary>
        IReadOnlyDictionary<string, Type> Columns { get; }
    }

    public class ResultFieldType : IResultFieldType
    {
        internal ResultFieldType(XElement fieldType)
        {
            Columns = fieldType.Elements("Column").ToDictionary(column => (string)column.Attribute("Name"), column => Type.GetType("System." + (string)column.Attribute("Type"), true));
        }

        public IReadOnlyDictionary<string, Type> Columns { get; }
    }

    public class DomainDataSetManager
    {
        public DomainDataSetManager(object dataSource)
        {
            DataSource = dataSource;
        }

        public object DataSource { get; }
    }

    public interface IDataSourceConnection
    {
        object GetConnectionProperty(ConnectionProperty connectionProperty);
    }

    public enum ConnectionProperty
    {
        FileName,
        ExtendedProperties
    }

    public enum ConnectionType
    {
        Database
    }

    public static class ConnectionPropertyHelper
    {
        public static string GetFileNameWithNoDatabaseExtension(string fileName, ConnectionType connectionType) => Path.ChangeExtension(fileName, null);
    }

    /// <summary>The project file as a database connection.</summary>
    internal class ProjectFileConnection : IDataSourceConnection
    {
        private readonly string m_fileName;

        internal ProjectFileConnection(string fileName)
        {
            m_fileName = fileName;
        }

        public object GetConnectionProperty(ConnectionProperty connectionProperty)
        {
            return connectionProperty == ConnectionProperty.FileName ? m_fileName : ConnectionType.Database;
        }
    }

    public interface IUserWarningCallback
    {
    }

    public interface INumericalEngine
    {
    }

    /// <summary>
    /// Runs the engine's RunImpl, makes its result data connection once, and raises the four
    /// calculation events.
    /// </summary>
    public abstract class NumericalEngineBase : INumericalEngine
    {
        private IResultDataConnection m_resultDataConnection;

        protected NumericalEngineBase(IDomainDataSet domainDataSet, string numericalEngineTypeName)
        {
            DomainDataSet = domainDataSet;
        }

        public event EventHandler CalculationStarted;
        public event EventHandler CalculationFinished;
        public event EventHandler ScenarioCalculationStarted;
        public event EventHandler ScenarioCalculationFinished;

        public IDomainDataSet DomainDataSet { get; }

        public IResultDataConnection ResultDataConnection => m_resultDataConnection ??= NewResultDataConnection();

        public void Run(ModelingElementCollection modelingElements) => RunImpl(modelingElements);

        protected abstract void RunImpl(ModelingElementCollection modelingElements);

        protected abstract IResultDataConnection NewResultDataConnection();

        protected void OnCalculationStarted(EventArgs e) => CalculationStarted?.Invoke(this, e);

        protected void OnCalculationFinished(EventArgs e) => CalculationFinished?.Invoke(this, e);

        protected void OnScenarioCalculationStarted(EventArgs e) => ScenarioCalculationStarted?.Invoke(this, e);

        protected void OnScenarioCalculationFinished(EventArgs e) => ScenarioCalculationFinished?.Invoke(this, e);
    }

    public interface IResultDataConnection
    {
        IDomainDataSet DomainDataSet { get; }
        StandardResultRecordDataBrokerBase StandardResultRecordDataBroker { get; }
        void Open(int resultConnectionID);
        void Close(int resultConnectionID);
        void Deactivate(int resultConnectionID);
        bool HasResults(int resultConnectionID);
        bool IsActive(int resultConnectionID);
        string[] ResultPathAndFileNamesFor(string databasePathAndFileName);
        HmIDCollection ResultConnectionIDs();
        ResultRecordDataBrokerBase ResultRecordDataBroker(string resultRecordTypeName);
    }

    public abstract class ResultDataConnectionBase : IResultDataConnection
    {
        protected ResultDataConnectionBase(IDomainDataSet domainDataSet, INumericalEngine numericalEngine)
        {
            DomainDataSet = domainDataSet;
        }

        public IDomainDataSet DomainDataSet { get; }

        public StandardResultRecordDataBrokerBase StandardResultRecordDataBroker => (StandardResultRecordDataBrokerBase)NewStandardResultRecordDataBroker();

        public ResultRecordDataBrokerBase ResultRecordDataBroker(string resultRecordTypeName) => (ResultRecordDataBrokerBase)NewResultRecordDataBroker(resultRecordTypeName);

        public abstract double[] TimeStepsInSeconds(int scenarioID);
        public abstract void Open(int resultConnectionID);
        public abstract void Close(int resultConnectionID);
        public abstract void Deactivate(int resultConnectionID);
        public abstract bool HasResults(int resultConnectionID);
        public abstract bool IsActive(int resultConnectionID);
        public abstract string[] ResultPathAndFileNamesFor(string databasePathAndFileName);
        public abstract HmIDCollection ResultConnectionIDs();

        protected abstract IResultRecordDataBroker NewResultRecordDataBroker(string resultRecordTypeName);

        protected abstract IResultRecordDataBroker NewStandardResultRecordDataBroker();
    }

    public interface IResultRecordDataBroker
    {
    }

    public abstract class ResultRecordDataBrokerBase : IResultRecordDataBroker
    {
        protected ResultRecordDataBrokerBase(IResultDataConnection resultDataConnection, string resultRecordTypeName)
        {
            ResultDataConnection = resultDataConnection;
        }

        protected IResultDataConnection ResultDataConnection { get; }

        public abstract object GetValue(int elementID, int resultConnectionID, string fieldTypeName, int timeStep);

        public abstract Array GetValuesOverTime(int elementID, int resultConnectionID, string fieldTypeName);

        /// <summary>An empty table with the field type's columns, and its manager.</summary>
        protected ICollectionFieldListManager NewEmptyCollectionFieldListManager(IResultFieldType fieldType, int filterID, out DataTable table)
        {
            table = new DataTable();
            foreach (KeyValuePair<string, Type> column in fieldType.Columns)
            {
                table.Columns.Add(column.Key, column.Value);
            }
            return new CollectionFieldListManagerBase(table);
        }
    }

    /// <summary>Reads one field for many elements through the broker whose record type lists it.</summary>
    public abstract class StandardResultRecordDataBrokerBase : IResultRecordDataBroker
    {
        protected StandardResultRecordDataBrokerBase(IResultDataConnection resultDataConnection)
        {
            ResultDataConnection = resultDataConnection;
        }

        protected IResultDataConnection ResultDataConnection { get; }

        public virtual IDictionary GetValues(HmIDCollection domainElementTypeIDs, int scenarioID, string fieldTypeName, int timeStep)
        {
            string resultRecordTypeName = ResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordTypeNameOf(fieldTypeName);
            ResultRecordDataBrokerBase broker = ResultDataConnection.ResultRecordDataBroker(resultRecordTypeName);
            Hashtable values = new Hashtable();
            foreach (int id in domainElementTypeIDs)
            {
                values[id] = broker.GetValue(id, scenarioID, fieldTypeName, timeStep);
            }
            return values;
        }
    }

    public interface ICollectionFieldListManager
    {
        DataTable Table { get; }
    }

    public class CollectionFieldListManagerBase : ICollectionFieldListManager
    {
        public const int NullFilterID = -1;

        public CollectionFieldListManagerBase(DataTable table)
        {
            Table = table;
        }

        public DataTable Table { get; }
    }
}

namespace Syrofen.Domain.ModelingObjects
{
    public interface IModelingElement
    {
        int Id { get; }
    }

    public class ModelingElementCollection : List<IModelingElement>
    {
    }

    public interface IModelingElementManager
    {
        HmIDCollection ElementIDs();
        IModelingElement Element(int id);
        /// <summary>The field's value, or null when it is unset.</summary>
        object GetValue(int id, string fieldName);
        void SetValue(int id, string fieldName, object value);
    }

    public enum ModelingElementType
    {
        Scenario
    }
}
