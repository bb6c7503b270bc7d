// Stand-in for the host framework's calculation support (Syrofen.Calculations.*), its licensing
// facade (Syrofen.LicensingFacade) and the feedback interfaces a host hands to an engine.
using System;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.User;

namespace Syrofen.Calculations.Support
{
    public interface INumericalEngineInput
    {
        void SetErrorSource(string errorSource);
        object GetSupportElementValue(string elementTypeName, string fieldName, int id);
        object GetDomainElementValue(string elementTypeName, string fieldName, int id);
        bool IsValidElementID(ModelingElementType elementType, int id);
        void SetActiveScenario(int scenarioID);
        IUserNotification CreateErrorUserNotification(int elementID, Enum messageKey, int messageID);
        void Dispose();
    }

    /// <summary>Reads the data set's field values for an engine; null when a value is unset.</summary>
    public class GenericNumericalEngineInput : INumericalEngineInput
    {
        private IDomainDataSet m_domainDataSet;
        private string m_errorSource;

        public GenericNumericalEngineInput(IDomainDataSet domainDataSet)
        {
            m_domainDataSet = domainDataSet;
        }

        public void SetErrorSource(string errorSource) => m_errorSource = errorSource;

        public object GetSupportElementValue(string elementTypeName, string fieldName, int id) => m_domainDataSet.SupportElementManager(elementTypeName).GetValue(id, fieldName);

        public object GetDomainElementValue(string elementTypeName, string fieldName, int id) => GetSupportElementValue(elementTypeName, fieldName, id);

        public bool IsValidElementID(ModelingElementType elementType, int id) => m_domainDataSet.SupportElementManager(elementType.ToString()).ElementIDs().Contains(id);

        /// <summary>The data set holds one value per field for every scenario, so there is nothing to switch.</summary>
        public void SetActiveScenario(int scenarioID)
        {
        }

        public IUserNotification CreateErrorUserNotification(int elementID, Enum messageKey, int messageID) => new UserNotification(elementID, messageKey, messageID, m_errorSource);

        public void Dispose() => m_domainDataSet = null;
    }

    internal record UserNotification(int ElementID, Enum MessageKey, int MessageID, string ErrorSource) : IUserNotification;

    public class EngineFatalErrorException : Exception
    {
        public EngineFatalErrorException(params IUserNotification[] userNotifications)
        {
            UserNotifications = userNotifications;
        }

        public IUserNotification[] UserNotifications { get; }
    }
}

namespace Syrofen.Calculations.GeneticAlgorithm
{
    public interface IOptimizationFeedBack
    {
        void UpdateOptimizationProgress(int generation, double bestFitness);
    }

    public interface IMessyOptimizationFeedBack
    {
    }

    public interface IFitnessEvaluationFeedBack
    {
    }
}

namespace Syrofen.Calculations.Pressure.Domain
{
    public interface IEngineUseNotificationCallBack
    {
        void OnPressureEngineUse();
    }
}

namespace Syrofen.LicensingFacade
{
    public class License
    {
    }
}
