using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Exceptions
{
    /// <summary>
    /// An argument has a value the operation cannot use.
    /// </summary>
    [Serializable]
    public class UnexpectedArgumentException : Exception
    {
        public UnexpectedArgumentException()
        {
        }

        public UnexpectedArgumentException(string message)
            : base(message)
        {
        }

        public UnexpectedArgumentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnexpectedArgumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A repository or its configuration could not be loaded.
    /// </summary>
    [Serializable]
    public class RepositoryLoadException : Exception
    {
        public RepositoryLoadException()
        {
        }

        public RepositoryLoadException(string message)
            : base(message)
        {
        }

        public RepositoryLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected RepositoryLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A server answered with something the client cannot use.
    /// </summary>
    [Serializable]
    public class ServerException : Exception
    {
        public ServerException()
        {
        }

        public ServerException(string message)
            : base(message)
        {
        }

        public ServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// An exception a server raised, with where it came from: the source, the server's stack
        /// trace and the name of the server's exception type.
        /// </summary>
        public ServerException(string message, Exception innerException, string source, string remoteStackTrace, string originalExceptionType)
            : base(message, innerException)
        {
            Source = source;
            RemoteStackTrace = remoteStackTrace;
            OriginalExceptionType = originalExceptionType;
        }

        public string RemoteStackTrace { get; private set; }

        public string OriginalExceptionType { get; private set; }

        protected ServerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A transactional repository was changed or read outside a transaction.
    /// </summary>
    [Serializable]
    public class OperationOutsideTransactionException : Exception
    {
        public OperationOutsideTransactionException()
        {
        }

        public OperationOutsideTransactionException(string message)
            : base(message)
        {
        }

        public OperationOutsideTransactionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected OperationOutsideTransactionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The current user may not perform an operation; the message names the operation.
    /// </summary>
    [Serializable]
    public class PermissionException : Exception
    {
        public PermissionException()
        {
        }

        public PermissionException(string message)
            : base(message)
        {
        }

        public PermissionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PermissionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A table column name is invalid or unknown.
    /// </summary>
    [Serializable]
    public class TableColumnNameException : Exception
    {
        public TableColumnNameException()
        {
        }

        public TableColumnNameException(string message)
            : base(message)
        {
        }

        public TableColumnNameException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected TableColumnNameException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A file of a repository (GBFS) is invalid or corrupted.
    /// </summary>
    [Serializable]
    public partial class InvalidGBFSException : Exception
    {
        public InvalidGBFSException()
        {
        }

        public InvalidGBFSException(string message)
            : base(message)
        {
        }

        public InvalidGBFSException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidGBFSException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// No installed data covers the country.
    /// </summary>
    [Serializable]
    public class CountryUnavailableException : Exception
    {
        public CountryUnavailableException()
        {
        }

        public CountryUnavailableException(string message)
            : base(message)
        {
        }

        public CountryUnavailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CountryUnavailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A JSON object names a type that cannot be deserialized.
    /// </summary>
    [Serializable]
    public class UnknownJSONTypeException : Exception
    {
        public UnknownJSONTypeException()
        {
        }

        public UnknownJSONTypeException(string message)
            : base(message)
        {
        }

        public UnknownJSONTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnknownJSONTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A transaction was begun on a thread that already has one open.
    /// </summary>
    [Serializable]
    public class ReentrantTransactionException : Exception
    {
        public ReentrantTransactionException()
        {
        }

        public ReentrantTransactionException(string message)
            : base(message)
        {
        }

        public ReentrantTransactionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ReentrantTransactionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The operation needs local map data and there is none.
    /// </summary>
    [Serializable]
    public class NoLocalDataException : Exception
    {
        public NoLocalDataException()
        {
        }

        public NoLocalDataException(string message)
            : base(message)
        {
        }

        public NoLocalDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NoLocalDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Labels were placed or tested at the wrong stage of rendering.
    /// </summary>
    [Serializable]
    public class MapLabelException : Exception
    {
        public MapLabelException()
        {
        }

        public MapLabelException(string message)
            : base(message)
        {
        }

        public MapLabelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MapLabelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A table schema is malformed.
    /// </summary>
    [Serializable]
    public class InvalidSchemaException : Exception
    {
        public InvalidSchemaException()
        {
        }

        public InvalidSchemaException(string message)
            : base(message)
        {
        }

        public InvalidSchemaException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidSchemaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A compiled map style (cam) file is invalid.
    /// </summary>
    [Serializable]
    public class InvalidCamFileException : Exception
    {
        public InvalidCamFileException()
        {
        }

        public InvalidCamFileException(string message)
            : base(message)
        {
        }

        public InvalidCamFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidCamFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The map data is missing something the operation needs.
    /// </summary>
    [Serializable]
    public class DataProblemException : Exception
    {
        public DataProblemException()
        {
        }

        public DataProblemException(string message)
            : base(message)
        {
        }

        public DataProblemException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DataProblemException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An address is too long to be geocoded.
    /// </summary>
    [Serializable]
    public class AddressIsTooLongException : Exception
    {
        public AddressIsTooLongException()
        {
        }

        public AddressIsTooLongException(string message)
            : base(message)
        {
        }

        public AddressIsTooLongException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected AddressIsTooLongException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A value was not found in a collection.
    /// </summary>
    [Serializable]
    public class ValueNotFoundException : Exception
    {
        public ValueNotFoundException()
        {
        }

        public ValueNotFoundException(string message)
            : base(message)
        {
        }

        public ValueNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ValueNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The user account has expired.
    /// </summary>
    [Serializable]
    public class UserExpiredException : Exception
    {
        public UserExpiredException()
        {
        }

        public UserExpiredException(string message)
            : base(message)
        {
        }

        public UserExpiredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UserExpiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The platform (process bitness) is not supported.
    /// </summary>
    [Serializable]
    public class UnsupportedPlatformException : Exception
    {
        public UnsupportedPlatformException()
        {
        }

        public UnsupportedPlatformException(string message)
            : base(message)
        {
        }

        public UnsupportedPlatformException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnsupportedPlatformException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The operation is not available with a GeoStream repository.
    /// </summary>
    [Serializable]
    public class UnavailableOnGeoStreamException : Exception
    {
        public UnavailableOnGeoStreamException()
        {
        }

        public UnavailableOnGeoStreamException(string message)
            : base(message)
        {
        }

        public UnavailableOnGeoStreamException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnavailableOnGeoStreamException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A repository cannot be disposed while it is in use.
    /// </summary>
    [Serializable]
    public class UnableToDisposeRepositoryException : Exception
    {
        public UnableToDisposeRepositoryException()
        {
        }

        public UnableToDisposeRepositoryException(string message)
            : base(message)
        {
        }

        public UnableToDisposeRepositoryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnableToDisposeRepositoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// More than one geocoder was found where one was expected.
    /// </summary>
    [Serializable]
    public class TooManyGeocodersException : Exception
    {
        public TooManyGeocodersException()
        {
        }

        public TooManyGeocodersException(string message)
            : base(message)
        {
        }

        public TooManyGeocodersException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected TooManyGeocodersException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The licensed time limit has passed.
    /// </summary>
    [Serializable]
    public class TimeLimitExceededException : Exception
    {
        public TimeLimitExceededException()
        {
        }

        public TimeLimitExceededException(string message)
            : base(message)
        {
        }

        public TimeLimitExceededException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected TimeLimitExceededException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An object does not implement the interface the collection needs.
    /// </summary>
    [Serializable]
    public class ObjectDoesNotDeriveCorrectInterfaceException : Exception
    {
        public ObjectDoesNotDeriveCorrectInterfaceException()
        {
        }

        public ObjectDoesNotDeriveCorrectInterfaceException(string message)
            : base(message)
        {
        }

        public ObjectDoesNotDeriveCorrectInterfaceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ObjectDoesNotDeriveCorrectInterfaceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A region is missing.
    /// </summary>
    [Serializable]
    public class NullRegionException : Exception
    {
        public NullRegionException()
        {
        }

        public NullRegionException(string message)
            : base(message)
        {
        }

        public NullRegionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NullRegionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Rendering needs a map style and none is set.
    /// </summary>
    [Serializable]
    public class NoMapStyleException : Exception
    {
        public NoMapStyleException()
        {
        }

        public NoMapStyleException(string message)
            : base(message)
        {
        }

        public NoMapStyleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NoMapStyleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// No geocoder is available for the country.
    /// </summary>
    [Serializable]
    public class NoGeoCoderException : Exception
    {
        public NoGeoCoderException()
        {
        }

        public NoGeoCoderException(string message)
            : base(message)
        {
        }

        public NoGeoCoderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NoGeoCoderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A map style does not match the version of the SDK.
    /// </summary>
    [Serializable]
    public class MapStyleVersionMismatchException : Exception
    {
        public MapStyleVersionMismatchException()
        {
        }

        public MapStyleVersionMismatchException(string message)
            : base(message)
        {
        }

        public MapStyleVersionMismatchException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MapStyleVersionMismatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// JSON text or a JSON object is not in the expected form.
    /// </summary>
    [Serializable]
    public class JSONFormatException : Exception
    {
        public JSONFormatException()
        {
        }

        public JSONFormatException(string message)
            : base(message)
        {
        }

        public JSONFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected JSONFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A JSON value could not be cloned.
    /// </summary>
    [Serializable]
    public class JSONCloneException : Exception
    {
        public JSONCloneException()
        {
        }

        public JSONCloneException(string message)
            : base(message)
        {
        }

        public JSONCloneException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected JSONCloneException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A region level number is out of range.
    /// </summary>
    [Serializable]
    public class InvalidLevelNumberException : Exception
    {
        public InvalidLevelNumberException()
        {
        }

        public InvalidLevelNumberException(string message)
            : base(message)
        {
        }

        public InvalidLevelNumberException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidLevelNumberException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A JSON member name is reserved or invalid.
    /// </summary>
    [Serializable]
    public class InvalidJSONNameException : Exception
    {
        public InvalidJSONNameException()
        {
        }

        public InvalidJSONNameException(string message)
            : base(message)
        {
        }

        public InvalidJSONNameException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidJSONNameException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Data passed between managed and native code is not laid out as expected.
    /// </summary>
    [Serializable]
    public class InteropException : Exception
    {
        public InteropException()
        {
        }

        public InteropException(string message)
            : base(message)
        {
        }

        public InteropException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InteropException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The culture is not available.
    /// </summary>
    [Serializable]
    public class CultureNotAvailableException : Exception
    {
        public CultureNotAvailableException()
        {
        }

        public CultureNotAvailableException(string message)
            : base(message)
        {
        }

        public CultureNotAvailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CultureNotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An object graph contains a cycle where none is allowed.
    /// </summary>
    [Serializable]
    public class CircularReferenceException : Exception
    {
        public CircularReferenceException()
        {
        }

        public CircularReferenceException(string message)
            : base(message)
        {
        }

        public CircularReferenceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CircularReferenceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A call was cancelled.
    /// </summary>
    [Serializable]
    public class CallCancelledException : Exception
    {
        public CallCancelledException()
        {
        }

        public CallCancelledException(string message)
            : base(message)
        {
        }

        public CallCancelledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CallCancelledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The geocoder failed internally.
    /// </summary>
    [Serializable]
    public class InternalGeoCoderException : Exception
    {
        public InternalGeoCoderException()
        {
        }

        public InternalGeoCoderException(string message)
            : base(message)
        {
        }

        public InternalGeoCoderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InternalGeoCoderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A repository id names no open repository.
    /// </summary>
    [Serializable]
    public class NoSuchRepositoryException : Exception
    {
        public NoSuchRepositoryException()
        {
        }

        public NoSuchRepositoryException(string message)
            : base(message)
        {
        }

        public NoSuchRepositoryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NoSuchRepositoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The licence is missing or not valid for the operation.
    /// </summary>
    [Serializable]
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException()
        {
        }

        public InvalidLicenseException(string message)
            : base(message)
        {
        }

        public InvalidLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// No repository is set for the current thread.
    /// </summary>
    [Serializable]
    public class RepositoryNotSetException : Exception
    {
        public RepositoryNotSetException()
        {
        }

        public RepositoryNotSetException(string message)
            : base(message)
        {
        }

        public RepositoryNotSetException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected RepositoryNotSetException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Serialized data does not describe a valid object.
    /// </summary>
    [Serializable]
    public class SerializationException : Exception
    {
        public SerializationException()
        {
        }

        public SerializationException(string message)
            : base(message)
        {
        }

        public SerializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SerializationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A data file could not be mapped into memory.
    /// </summary>
    [Serializable]
    public class CouldNotMapFileException : Exception
    {
        public CouldNotMapFileException()
        {
        }

        public CouldNotMapFileException(string message)
            : base(message)
        {
        }

        public CouldNotMapFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CouldNotMapFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// An auxiliary map layer is invalid.
    /// </summary>
    [Serializable]
    public class InvalidAuxiliaryLayerException : Exception
    {
        public InvalidAuxiliaryLayerException()
        {
        }

        public InvalidAuxiliaryLayerException(string message)
            : base(message)
        {
        }

        public InvalidAuxiliaryLayerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidAuxiliaryLayerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// A PNG image could not be decoded.
    /// </summary>
    [Serializable]
    public class FailedToDecodePNGException : Exception
    {
        public FailedToDecodePNGException()
        {
        }

        public FailedToDecodePNGException(string message)
            : base(message)
        {
        }

        public FailedToDecodePNGException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FailedToDecodePNGException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// A file could not be opened.
    /// </summary>
    [Serializable]
    public class FileCanNotBeOpenedException : Exception
    {
        public FileCanNotBeOpenedException()
        {
        }

        public FileCanNotBeOpenedException(string message)
            : base(message)
        {
        }

        public FileCanNotBeOpenedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FileCanNotBeOpenedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// Writing a file failed.
    /// </summary>
    [Serializable]
    public class WriteFailureException : Exception
    {
        public WriteFailureException()
        {
        }

        public WriteFailureException(string message)
            : base(message)
        {
        }

        public WriteFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected WriteFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// Reading a file failed.
    /// </summary>
    [Serializable]
    public class ReadFailureException : Exception
    {
        public ReadFailureException()
        {
        }

        public ReadFailureException(string message)
            : base(message)
        {
        }

        public ReadFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ReadFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// Seeking in a file failed.
    /// </summary>
    [Serializable]
    public class SeekFailureException : Exception
    {
        public SeekFailureException()
        {
        }

        public SeekFailureException(string message)
            : base(message)
        {
        }

        public SeekFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SeekFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// The size of a file could not be read.
    /// </summary>
    [Serializable]
    public class GetFileSizeFailureException : Exception
    {
        public GetFileSizeFailureException()
        {
        }

        public GetFileSizeFailureException(string message)
            : base(message)
        {
        }

        public GetFileSizeFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected GetFileSizeFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// The engine failed internally.
    /// </summary>
    [Serializable]
    public class InternalFailureException : Exception
    {
        public InternalFailureException()
        {
        }

        public InternalFailureException(string message)
            : base(message)
        {
        }

        public InternalFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InternalFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// The manifest of a repository is invalid.
    /// </summary>
    [Serializable]
    public class InvalidRepositoryManifestException : Exception
    {
        public InvalidRepositoryManifestException()
        {
        }

        public InvalidRepositoryManifestException(string message)
            : base(message)
        {
        }

        public InvalidRepositoryManifestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidRepositoryManifestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// A position is not valid.
    /// </summary>
    [Serializable]
    public class InvalidLatLonException : Exception
    {
        public InvalidLatLonException()
        {
        }

        public InvalidLatLonException(string message)
            : base(message)
        {
        }

        public InvalidLatLonException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidLatLonException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// An operation is not possible on the bounding box in its current state.
    /// </summary>
    [Serializable]
    public class BoundingBoxOperationException : Exception
    {
        public BoundingBoxOperationException()
        {
        }

        public BoundingBoxOperationException(string message)
            : base(message)
        {
        }

        public BoundingBoxOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected BoundingBoxOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// The engine reported an error this library has no exception for; Code is the engine's error.
    /// </summary>
    [Serializable]
    public class UnspecifiedFatalException : Exception
    {
        internal UnspecifiedFatalException(Internal.GBError code, string message)
            : base(string.IsNullOrEmpty(message) ? "Engine error " + code : message)
        {
            Code = code;
        }

        protected UnspecifiedFatalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal Internal.GBError Code { get; private set; }
    }

    /// <summary>
    /// A configuration file or setting is missing or invalid.
    /// </summary>
    [Serializable]
    public class ConfigurationException : Exception
    {
        public ConfigurationException()
        {
        }

        public ConfigurationException(string message)
            : base(message)
        {
        }

        public ConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A trial licence has expired or reached its usage limit.
    /// </summary>
    [Serializable]
    public class TrialExpiredException : Exception
    {
        public TrialExpiredException()
        {
        }

        public TrialExpiredException(string message)
            : base(message)
        {
        }

        public TrialExpiredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected TrialExpiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An SDK or test licence has reached its usage limit.
    /// </summary>
    [Serializable]
    public class SDKExpiredException : Exception
    {
        public SDKExpiredException()
        {
        }

        public SDKExpiredException(string message)
            : base(message)
        {
        }

        public SDKExpiredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SDKExpiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A test licence has passed its time limit.
    /// </summary>
    [Serializable]
    public class TestLicenseExpiredException : Exception
    {
        public TestLicenseExpiredException()
        {
        }

        public TestLicenseExpiredException(string message)
            : base(message)
        {
        }

        public TestLicenseExpiredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected TestLicenseExpiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A file of a repository (GBFS) is invalid or corrupted; FileName names the file.
    /// </summary>
    public partial class InvalidGBFSException
    {
        public InvalidGBFSException(string message, string fileName)
            : base(message)
        {
            FileName = fileName;
        }

        public InvalidGBFSException(string message, Exception innerException, string fileName)
            : base(message, innerException)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }

    /// <summary>
    /// The SDK failed internally; Code tells which internal check failed.
    /// </summary>
    [Serializable]
    public class SyraLorInternalException : Exception
    {
        public SyraLorInternalException()
        {
        }

        public SyraLorInternalException(string message)
            : base(message)
        {
        }

        public SyraLorInternalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        internal SyraLorInternalException(InternalExceptions code)
            : base("Internal error " + (int)code + " (" + code + ")")
        {
            Code = code;
        }

        internal SyraLorInternalException(string message, InternalExceptions code)
            : base(message)
        {
            Code = code;
        }

        protected SyraLorInternalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal InternalExceptions Code { get; private set; }
    }

    /// <summary>
    /// An asynchronous operation failed; the failure is the inner exception.
    /// </summary>
    [Serializable]
    public class AsyncException : Exception
    {
        public AsyncException(Exception innerException)
            : base(innerException == null ? "The asynchronous operation failed." : innerException.Message, innerException)
        {
        }

        protected AsyncException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The managed assembly and the native engine are of different versions.
    /// </summary>
    [Serializable]
    public class VersionMismatchException : Exception
    {
        public VersionMismatchException(string managedName, string nativePath, object managedVersion, object nativeVersion)
            : base(string.Format("{0} version {1} does not match the native engine {2} version {3}.", managedName, managedVersion, nativePath, nativeVersion))
        {
        }

        protected VersionMismatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A messages bundle (the phrases of a culture) is missing, invalid or defined twice.
    /// </summary>
    [Serializable]
    public class MessagesBundleException : Exception
    {
        public MessagesBundleException()
        {
        }

        public MessagesBundleException(string message)
            : base(message)
        {
        }

        public MessagesBundleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MessagesBundleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The messages bundle of the chosen culture has no phrases of the requested type.
    /// </summary>
    [Serializable]
    public class MessagesBundleTypeMissingException : MessagesBundleException
    {
        public MessagesBundleTypeMissingException()
        {
        }

        public MessagesBundleTypeMissingException(string message)
            : base(message)
        {
        }

        public MessagesBundleTypeMissingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MessagesBundleTypeMissingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The chosen culture has no text directions.
    /// </summary>
    [Serializable]
    public class TextDirectionsNotSupportedException : MessagesBundleTypeMissingException
    {
        public TextDirectionsNotSupportedException()
        {
        }

        public TextDirectionsNotSupportedException(string message)
            : base(message)
        {
        }

        public TextDirectionsNotSupportedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected TextDirectionsNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The chosen culture has no navigation strings.
    /// </summary>
    [Serializable]
    public class StringsNotSupportedException : MessagesBundleTypeMissingException
    {
        public StringsNotSupportedException()
        {
        }

        public StringsNotSupportedException(string message)
            : base(message)
        {
        }

        public StringsNotSupportedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected StringsNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The chosen culture has no (TTS) announcements.
    /// </summary>
    [Serializable]
    public class AnouncementsNotSupportedException : MessagesBundleTypeMissingException
    {
        public AnouncementsNotSupportedException()
        {
        }

        public AnouncementsNotSupportedException(string message)
            : base(message)
        {
        }

        public AnouncementsNotSupportedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected AnouncementsNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An encrypted or signed map style could not be read: unknown format version or a signature that is not supported or not valid.
    /// </summary>
    [Serializable]
    public class MapStyleDecryptionException : Exception
    {
        public MapStyleDecryptionException()
        {
        }

        public MapStyleDecryptionException(string message)
            : base(message)
        {
        }

        public MapStyleDecryptionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MapStyleDecryptionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A time zone (or its daylight saving rule) cannot be used, possibly because the files it came from are not loaded.
    /// </summary>
    [Serializable]
    public class UnsupportedTimeZoneException : Exception
    {
        public UnsupportedTimeZoneException()
        {
        }

        public UnsupportedTimeZoneException(string message)
            : base(message)
        {
        }

        public UnsupportedTimeZoneException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnsupportedTimeZoneException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A map control operation was called from a thread other than the control's UI thread.
    /// </summary>
    [Serializable]
    public class OperationOnNonUIThreadException : InvalidOperationException
    {
        public OperationOnNonUIThreadException()
        {
        }

        public OperationOnNonUIThreadException(string message)
            : base(message)
        {
        }

        public OperationOnNonUIThreadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected OperationOnNonUIThreadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A GeoStream renderer has a setting it cannot work with.
    /// </summary>
    [Serializable]
    public class GSRendererException : Exception
    {
        public GSRendererException()
        {
        }

        public GSRendererException(string message)
            : base(message)
        {
        }

        public GSRendererException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected GSRendererException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The data files of a data set cover overlapping regions of the same country.
    /// </summary>
    [Serializable]
    public class OverlappingRegionsException : Exception
    {
        public OverlappingRegionsException()
        {
        }

        public OverlappingRegionsException(string message)
            : base(message)
        {
        }

        public OverlappingRegionsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected OverlappingRegionsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A method was called before the call it depends on (for example a tile read before its super tile was rendered).
    /// </summary>
    [Serializable]
    public class MethodCalledOutOfOrderException : InvalidOperationException
    {
        public MethodCalledOutOfOrderException()
        {
        }

        public MethodCalledOutOfOrderException(string message)
            : base(message)
        {
        }

        public MethodCalledOutOfOrderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MethodCalledOutOfOrderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception an event reports (for example a failed map render).
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}

namespace Zennetia.SyraLor
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A state name is not known to the state map of the country.
    /// </summary>
    [Serializable]
    public class StateNotFoundException : Exception
    {
        public StateNotFoundException(string state)
            : base("State not found: " + state)
        {
            State = state;
        }

        protected StateNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string State { get; private set; }
    }

    /// <summary>
    /// A GeoStream server is older than this client needs.
    /// </summary>
    [Serializable]
    public class GeostreamVersionTooOldException : Exception
    {
        public GeostreamVersionTooOldException(Version serverVersion, Version requiredVersion)
            : base(string.Format("The GeoStream server version {0} is too old; version {1} or later is required.", serverVersion, requiredVersion))
        {
            ServerVersion = serverVersion;
            RequiredVersion = requiredVersion;
        }

        protected GeostreamVersionTooOldException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Version ServerVersion { get; private set; }

        public Version RequiredVersion { get; private set; }
    }

    /// <summary>
    /// An authentication token cannot be changed.
    /// </summary>
    [Serializable]
    public class ImmutableTokenException : Exception
    {
        public ImmutableTokenException()
        {
        }

        public ImmutableTokenException(string message)
            : base(message)
        {
        }

        public ImmutableTokenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ImmutableTokenException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
