/*
 * Keeps named queues, each a CustomQueue<T> stored as object, behind a lazily created singleton.
 * Producers fill queues with enqueue. dequeue calls the not-enough callback whenever a queue is
 * below its limit, and on an empty queue it also records the caller's info in waitDequeueOrder.
 * After a refill, popWaitDequeueList hands each recorded entry for that name to the wait callback.
 * Every call for one name must use the same T, or the cast from object throws.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QueueManager
{
	private static QueueManager mInstance = null;

    public static QueueManager instance
    {
        get
        {
            if ( mInstance == null ) 
			{
                mInstance = new QueueManager();
            }
            
            return mInstance;
        }
    }

    Dictionary<string, object> queueDictionary = new Dictionary<string, object>();

	public class QueueDelegate
	{
		public delegate void StringDelegate(string name);
		public delegate void StringObjectDelegate(string name, object obj);
	}

	private QueueDelegate.StringObjectDelegate waitDequeueDelegate;
	private QueueDelegate.StringDelegate queueIsNotEnoughDelegate;

	// 催促command delegate的機制，用於當沒有任何可供刪除的東西刪除時
	public void registerWaitDequeueDelegate(QueueDelegate.StringObjectDelegate callback)
	{
		// Removing before adding keeps a callback from being registered twice.
		waitDequeueDelegate -= callback;
		waitDequeueDelegate += callback;
	}
	
	public void unregisterWaitDequeueDelegate(QueueDelegate.StringObjectDelegate callback)
	{
		waitDequeueDelegate -= callback;
	}

	// queue末端需要東西加入的delegate
	public void registerQueueIsNotEnoughDelegate(QueueDelegate.StringDelegate callback)
	{
		queueIsNotEnoughDelegate -= callback;
		queueIsNotEnoughDelegate += callback;
	}
	
	public void unregisterQueueIsNotEnoughDelegate(QueueDelegate.StringDelegate callback)
	{
		queueIsNotEnoughDelegate -= callback;
	}


	// 當有人dequeue而沒有半點東西時，會被放來這邊等
	private List<KeyValuePair<string, object>> waitDequeueOrder = new List<KeyValuePair<string, object>>();
    // 建立指定名字的queue，queuelimit為queue低於此數量時要求補充的門檻
	public void createQueueIfNotExist<T>(string name, int queuelimit = 5)
    {

        // A new queue starts empty, so the refill callback is asked for items at once; an existing
        // queue keeps its contents and its original limit.
        if (!queueDictionary.ContainsKey(name))
        {
            CustomQueue<T> data = new CustomQueue<T>();
            data.limit = queuelimit;
            queueDictionary.Add(name, data);

            // 佇列長度不夠透過delegate請人補東西進來
            if (queueIsNotEnoughDelegate != null)
            {
                queueIsNotEnoughDelegate(name);
            }
        }
    }

	/**
	 * 只清除QueueMgr持有的一份refrence而已
	 * @param name
	 */
	public void clearQueue<T>(string name) 
	{
		// Waiters recorded for this name stay in waitDequeueOrder.
		if (queueDictionary.ContainsKey(name))
		{
			CustomQueue<T> data = (CustomQueue<T>)queueDictionary[name]; 
			data.queue.Clear();
			queueDictionary.Remove(name); 	
		}
	}
    
    public void enqueue<T>(string name, T queueObject)
    {
        // The queue must already exist, since an unknown name makes the dictionary lookup throw.
        // Enqueuing does not serve waiters.
        CustomQueue<T> data = (CustomQueue<T>)queueDictionary[name];  
        data.queue.Enqueue(queueObject);
    }

	// 將存在的queue dump出來
    public void dumpQueue<T>(string name)
    {
        CustomQueue<T> data = (CustomQueue<T>)queueDictionary[name];  
        if (data.queue.Count > 0)
        {
            string str = "Queue: ";
            List<T> queueData = new List<T>(data.queue);

            foreach (var obj in queueData)
            {
                str += (obj.ToString() + ", ");          
            }
            Debug.Log(str);
        }
        else
        {
            Debug.Log("Queue: " + name + " is empty");
        }
    }

	/*
	 * 把name為指定值的queue dequeue出來
	 * onDequeueInfo代表的是要binding在waitDequeueDelegate中被callback回來時候的特別資訊
	 */
	public T dequeue<T>(string name, object onDequeueInfo)
	{
		CustomQueue<T> data = (CustomQueue<T>)queueDictionary[name]; 
        
        // Example with limit 5: at 2 items the refill callback runs and one item is still
        // returned, leaving 1. At 0 items the caller gets default(T) and is recorded to be served
        // later.
        if (data.queue.Count < data.limit)
        {
            // queue中沒有東西可拿
            if (data.queue.Count == 0)
            {  
                waitDequeueOrder.Add(new KeyValuePair<string, object>(name, onDequeueInfo));
                if ( queueIsNotEnoughDelegate != null )
                {
                    queueIsNotEnoughDelegate(name);
                }
				return default(T);
            }
            // queue數量低於門檻，請更新新的東西填進queue中
            else
            {
					if ( queueIsNotEnoughDelegate != null )
					{
							queueIsNotEnoughDelegate(name);
					}
            }
            
        }  
        return data.queue.Dequeue();     
	}
    /*
	 * 把waitDequeueOrder list中associate到name queue的value都詢叫其info
	 * 並且將所有source已經是指定的queue的資料給刪掉
	 */
    public void popWaitDequeueList(string name)
    {
        // Iterates a copy because entries are removed from the real list during the loop; waiters
        // for the name are served in the order they were recorded.
        new List<KeyValuePair<string, object>>(waitDequeueOrder).ForEach((keyValuePair) =>
        {
            if (keyValuePair.Key == name)
            {
                waitDequeueDelegate(keyValuePair.Key, keyValuePair.Value);
                waitDequeueOrder.Remove(keyValuePair);
            }
        });
    }

}
