/*
 * Pairs a generic queue with the refill threshold QueueManager checks on dequeue.
 */
using System.Collections;
using System.Collections.Generic;

public class CustomQueue<T>
{
	public 	Queue<T>	queue = new Queue<T>();
	public  int 		limit = 3;

}
