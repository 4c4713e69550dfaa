using UnityEngine;


// Generic container to calculate average values. 
public class AverageValue
{
    public AverageValue()
    {

    }

    // Initializes the container with a bufferSize.
    // A large buffer will give a more stable result.
    public void Init( int bufferSize )
    {
        //Allocate a buffer of floats to hold values.
        this.buffer = new float[ bufferSize ];

        //Initialize the buffer.
        for ( int i = 0; i < bufferSize; ++i )
        {
            this.buffer[ i ] = 0;
        }

        //Set the buffer index to the first element in the buffer.
        this.bufferIndex = 0;
        this.bufferCount = 0;
        this.average = 0;
        this.total = 0;
        this.bufferCapacity = bufferSize;
    }

    /// <summary>
    /// Averages the last bufferCapacity values. Example with capacity 3, adding 3, 6, 9, 12: the
    /// totals are 3, 9, 18, 27 and the averages 3, 4.5, 6, 9.
    /// </summary>
    public void AddValue( float val )
    {
        //Increase the number of values consumed.
        ++this.bufferCount;

        //Clip at the buffer capacity.
        if ( this.bufferCount > this.bufferCapacity )
        {
            this.bufferCount = this.bufferCapacity;
        }

        //Increment the buffer index.
        ++this.bufferIndex;

        //Wrap the index if we reached the end on our circular buffer.
        if ( this.bufferIndex >= this.bufferCapacity )
        {
            this.bufferIndex = 0;
        }

        //Get the oldest value that is currently stored in the buffer.
        float oldestVal = this.buffer[ this.bufferIndex ];

        //Replace the oldest value with the new value.
        this.buffer[ this.bufferIndex ] = val;

        //Update the total.
        total += val - oldestVal;

        //Finally update the average.
        average = total / bufferCount;
    }

    public float Average
    {
        get
        {
            return average;
        }
    }

    float[] buffer;
    int bufferIndex;
    float bufferCount;
    int bufferCapacity;
    float average;
    float total;
}
